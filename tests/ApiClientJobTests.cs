/*
 * Runs the API client against the test server. Each test takes a signed-in client, its auth info
 * and its retry handler from TestUserAuthInfo.Client, which uses the default account unless a user
 * and password are given. It then calls a group of endpoints and checks the answers the server's
 * seeded data should give. The server's state, such as joined challenges, entries and device
 * links, is shared across tests. TestServer.Fault makes the server answer a path with an error
 * status, for a given number of calls where one is passed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Xunit;

namespace TellaLor.Tests
{
    public class ApiClientJobTests
    {
        [Fact]
        public async Task ChallengesAreListedJoinedLeftHiddenAndMadePrivate()
        {
            var (client, _, _) = await TestUserAuthInfo.Client();
            var joined = await client.GetChallengesAsync();
            // Challenge 101 is expected to be joined from the start and 102 joinable. The rest of
            // the test moves 102 through join, privacy change, leave and hide.
            Assert.Contains(joined, c => c.Id == 101);
            var water = (await client.GetJoinableChallengesAsync()).Single(c => c.Id == 102);

            Assert.NotNull(await client.JoinChallenge(water, PrivacyToggle.Private));
            Assert.Contains(await client.GetChallengesAsync(), c => c.Id == 102);
            // The privacy update must return true for the challenge just joined. GetChallengeAsync
            // takes the id as a string.
            Assert.True(await client.UpdatePrivacySettingAsync(water, PrivacyToggle.Public));
            Assert.Equal(102, (await client.GetChallengeAsync("102")).Id);

            Assert.NotNull(await client.LeaveChallenge(water));
            Assert.DoesNotContain(await client.GetChallengesAsync(), c => c.Id == 102);
            // Hiding after leaving also removes 102 from the joinable list, so the default account
            // keeps 102 hidden afterwards.
            Assert.NotNull(await client.HideChallenge(water));
            Assert.DoesNotContain(await client.GetJoinableChallengesAsync(), c => c.Id == 102);
        }

        [Fact]
        public async Task TrackingEntriesAndCommentsReachTheFeed()
        {
            var (client, _, _) = await TestUserAuthInfo.Client();
            var steps = await client.GetChallengeAsync("101");
            var levels = new System.Collections.Concurrent.ConcurrentQueue<LevelUpEventArgs>();
            client.DidLevelUp += (s, e) => levels.Enqueue(e);
            var tracked = await client.AddActivityEntryAsync(steps, 2500f, null, DateTime.Today);
            // Entries of 2500 are added until TotalPoints reaches 500. That crossing must raise
            // exactly one level-up, from Silver to Gold. Eventually waits because the event can
            // arrive after the awaited call returns, which is also why the handler fills a
            // concurrent queue.
            while (tracked.TotalPoints < 500)
            {
                tracked = await client.AddActivityEntryAsync(steps, 2500f, null, DateTime.Today);
            }
            await CoreJobTests.Eventually(() => !levels.IsEmpty);
            var levelUp = Assert.Single(levels);
            Assert.Equal("Gold", levelUp.LevelEarned.Name);
            Assert.Equal("Silver", levelUp.PreviousLevelEarned.Name);

            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE, 2.5 prints as "2,5". The feed must still show "2.5", so the value
                // has to be sent without regard to the current culture. The finally block puts the
                // culture back for the rest of the thread.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                await client.AddActivityEntryAsync(steps, 2.5f, null, DateTime.Today);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            var entry = (await client.GetActivityFeedForChallengeAsync(steps, ActivityFilter.Me, 1)).First();
            Assert.Equal("2.5", entry.Value);
            // The quotes check that text with JSON-significant characters comes back unchanged.
            Assert.True(await client.AddActivityCommentAsync(entry, steps, "Nice \"walk\""));
            entry = (await client.GetActivityFeedForChallengeAsync(steps, ActivityFilter.Me, 1)).First(e => e.Id == entry.Id);
            var comment = Assert.Single(entry.Comments);
            Assert.Equal("Nice \"walk\"", comment.Value);

            Assert.True(await client.DeleteActivityCommentAsync(entry, comment.Id));
            Assert.True(await client.DeleteActivityEntryAsync(steps, entry.Id));
            Assert.DoesNotContain(await client.GetActivityFeedForChallengeAsync(steps, ActivityFilter.Me, 1), e => e.Id == entry.Id);
        }

        [Fact]
        public async Task LeaderboardListsTheParticipants()
        {
            var (client, _, _) = await TestUserAuthInfo.Client();
            var steps = await client.GetChallengeAsync("101");
            // The entry makes sure the user has activity in challenge 101 before the board is
            // read. MyEntry must be the signed-in user's own row.
            await client.AddActivityEntryAsync(steps, 100f, "", DateTime.Today);
            var board = (await client.GetLeaderBoardForChallenge(steps, new AvailableLeaderboardType("Top20", "Top 20"))).Leaderboard;
            Assert.Contains(board.LeaderboardEntries, e => e.DisplayName == "alice");
            Assert.Equal("alice", board.MyEntry.DisplayName);
        }

        [Fact]
        public async Task RewardsAreListedAndClaimed()
        {
            // The second account's rewards are expected in level order 1, 2, 3, and claiming the
            // first must give a non-blank code.
            var (client, _, _) = await TestUserAuthInfo.Client("bob", "Bob#2024");
            var rewards = await client.GetRewardsAsync();
            Assert.Equal(new[] { 1, 2, 3 }, rewards.Select(r => r.LevelOrder));
            var claim = await client.ClaimReward(rewards[0]);
            Assert.False(string.IsNullOrWhiteSpace(claim.ClaimCode));
            Assert.NotEmpty((await client.GetRewardsPointsHistory()).PointsHistoryItems);
            Assert.NotEmpty((await client.GetRewardsAboutTheProgram()).HtmlContent);
        }

        [Fact]
        public async Task DevicesAreConnectedAndDisconnected()
        {
            var (client, _, _) = await TestUserAuthInfo.Client();
            var device = (await client.GetDeviceListAsync()).Devices.First(d => d.Source == "googlefit");
            // Each status check reads a fresh device list. Connecting must answer "OK", and
            // removing must leave googlefit not Connected.
            Assert.Equal("OK", await client.ConnectDeviceAsync(device));
            Assert.True((await client.GetDeviceListAsync()).Devices.First(d => d.Source == "googlefit").AssociationStatus == Device.DeviceAssociationStatus.Connected);
            await client.RemoveSelectedDeviceAsync(device);
            Assert.False((await client.GetDeviceListAsync()).Devices.First(d => d.Source == "googlefit").AssociationStatus == Device.DeviceAssociationStatus.Connected);
            Assert.NotNull((await client.GetValidicIdentity()).ValidicUserId);
        }

        [Fact]
        public async Task ProfileIsReadAndTheAvatarUploaded()
        {
            var (client, auth, _) = await TestUserAuthInfo.Client();
            var profile = await client.GetUserProfileAsync();
            Assert.Equal("alice", profile.UserName);
            Assert.Equal("alice", auth.UserName);

            // Seven bytes, matching Size "7", are sent as base64 text. The avatar URL of the
            // reread profile is then fetched with a plain HTTP client and must return exactly
            // those bytes.
            var png = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            Assert.NotNull(await client.PostUserAvatarAsync(new AvatarUploadModel { EncodedString = png, Size = "7" }));
            var served = await TestServer.Http().GetByteArrayAsync((await client.GetUserProfileAsync()).AvatarUrl);
            Assert.Equal(Convert.FromBase64String(png), served);
        }

        [Fact]
        public async Task BrandingAndTheEmployerOfAGroupCode()
        {
            var (client, auth, _) = await TestUserAuthInfo.Client();
            Assert.Equal("Acme Wellness", (await client.GetBrandingAsync()).ServiceName);
            var employer = await client.GetEmployerName("acme");
            Assert.Equal("Acme Health", employer.EmployerName);
            Assert.Equal(TestServer.BaseUrl, employer.BaseUrl);
            // An unknown group code gives an empty EmployerName, not null or an exception.
            Assert.Equal("", (await client.GetEmployerName("nosuchcode")).EmployerName);

            // The request is built directly through ApiRequestFactory, with a LoggerManager given
            // an empty reporter array.
            var lookup = new ApiRequestFactory(auth, new Landedor.ApiClient.Analytics.LoggerManager(new Landedor.ApiClient.Analytics.ILogReporter[0])).Create<GetEmployerNameByGroupCodeApiRequest>();
            await lookup.MakeApiRequestAsync("api/rewards/levels");
            // The fault is armed after the first call, so only the group-code lookup meets the
            // 403. That lookup passes false and GET, and the exception message is expected to
            // report an auth header 0 characters long.
            await TestServer.Fault("api/groupcode/nosuchcode", 403);
            var forbidden = await Assert.ThrowsAsync<ApiHttpRequestException>(() => lookup.MakeApiRequestAsync("api/groupcode/nosuchcode", false, System.Net.Http.HttpMethod.Get));
            Assert.Contains("Invalid auth header 0 characters long", forbidden.Message);
        }

        [Fact]
        public async Task FeedbackAndRecommendations()
        {
            var (client, _, _) = await TestUserAuthInfo.Client();
            var recommendations = (await client.GetActivityRecommendations()).ResponseObject;
            Assert.NotEmpty(recommendations);
            var feedback = new Feedback { RecommendationId = "7", RecommendationType = RecommendationType.Activity, UserRating = "thumbs_up" };
            // PostFeedback takes the full URL. The rating posted for recommendation "7" is read
            // back by the number 7.
            Assert.NotNull(await client.PostFeedback(TestServer.BaseUrl + "recommendations/feedback", feedback));
            Assert.Equal("thumbs_up", (await client.GetFeedback(7, RecommendationType.Activity)).Feedback.UserRating);
        }

        [Fact]
        public async Task ConsentsOutcomesLearningFeaturesAndMigration()
        {
            var (alice, _, _) = await TestUserAuthInfo.Client();
            // The accounts are seeded differently. The default one has signed all consents, is not
            // migrated, and has RewardsV2 on and landingPageV2 off. "bob" still has consents to
            // sign, and "carol" is migrated.
            Assert.False((await alice.GetConsents()).UserHasUnsignedConsents);
            Assert.True((await alice.GetOutcomesProgramAsync()).IsEnabled);
            Assert.NotEmpty((await alice.GetLearningDetailsAsync(new[] { "sleep-basics" })).LearningDetailItems);
            Assert.True((await alice.GetUserFeaturesRequest(FeatureFlags.RewardsV2)).Value);
            Assert.False((await alice.GetUserFeaturesRequest(FeatureFlags.landingPageV2)).Value);
            Assert.False((await alice.GetLOMigrationAsync()).Migrated);

            var (bob, _, _) = await TestUserAuthInfo.Client("bob", "Bob#2024");
            Assert.True((await bob.GetConsents()).UserHasUnsignedConsents);
            var (carol, _, _) = await TestUserAuthInfo.Client("carol", "Carol#2024");
            Assert.True((await carol.GetLOMigrationAsync()).Migrated);
        }

        [Fact]
        public async Task CsLoginCookieComesFromTheEmployerSite()
        {
            var (client, _, _) = await TestUserAuthInfo.Client();
            Assert.StartsWith(".Landedor=", await client.GetCSLoginCookie());
        }

        [Fact]
        public async Task AnUnauthorizedCallAsksForSignIn()
        {
            var (stranger, auth, _) = await TestUserAuthInfo.Client();
            // A token the server rejects must make the call give null instead of throwing, and
            // must raise AuthenticationRequired before the await completes.
            auth.AuthToken = "not-a-token";
            bool asked = false;
            stranger.AuthenticationRequired += (s, e) => asked = true;
            Assert.Null(await stranger.GetRewardsAsync());
            Assert.True(asked);
        }

        [Fact]
        public async Task ServerErrorsAreRetriedThenTheUserDecides()
        {
            var (client, _, retry) = await TestUserAuthInfo.Client();
            var asked = new System.Collections.Generic.List<NetworkingErrorEventArgs>();
            bool answer = true;
            // The handler records each ask and answers through the event's TaskCompletionSource
            // with the current value of answer.
            retry.NetworkingError += (s, e) => { asked.Add(e); e.TaskCompletionSource.TrySetResult(answer); };

            // Four failures are more than the client's own retries absorb, so the user is asked
            // exactly once. Answering true lets a further attempt reach the healthy server.
            await TestServer.Fault("api/rewards/levels", 500, 4);
            Assert.NotEmpty(await client.GetRewardsAsync());
            Assert.Single(asked);

            // Declining after the same four failures makes the call give null.
            answer = false;
            await TestServer.Fault("api/rewards/levels", 500, 4);
            Assert.Null(await client.GetRewardsAsync());
            Assert.Equal(2, asked.Count);

            // A single 503 already reaches the user as the third ask. Since answer is still false,
            // the call gives null, and the exception passed to the handler carries
            // MaintenanceMode.
            await TestServer.Fault("api/rewards/levels", 503, 1, "Back soon");
            Assert.Null(await client.GetRewardsAsync());
            var maintenance = Assert.IsType<ApiHttpRequestException>(asked[2].Exception);
            Assert.Equal(ApiStatusCode.MaintenanceMode, maintenance.ApiStatusCode);
        }
    }
}
