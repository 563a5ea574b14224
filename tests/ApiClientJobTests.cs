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
            var (client, _) = await TestUserAuthInfo.Client();
            var joined = await client.GetChallengesAsync();
            Assert.Contains(joined, c => c.Id == 101);
            var water = (await client.GetJoinableChallengesAsync()).Single(c => c.Id == 102);

            Assert.NotNull(await client.JoinChallenge(water, PrivacyToggle.Private));
            Assert.Contains(await client.GetChallengesAsync(), c => c.Id == 102);
            Assert.True(await client.UpdatePrivacySettingAsync(water, PrivacyToggle.Public));
            Assert.Equal(102, (await client.GetChallengeAsync("102")).Id);

            Assert.NotNull(await client.LeaveChallenge(water));
            Assert.DoesNotContain(await client.GetChallengesAsync(), c => c.Id == 102);
            Assert.NotNull(await client.HideChallenge(water));
            Assert.DoesNotContain(await client.GetJoinableChallengesAsync(), c => c.Id == 102);
        }
    }
}
