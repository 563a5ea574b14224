/*
 * Checks API client rules that need no server calls: the hosts ApiConfig gives per environment,
 * how base URLs are validated and derived, how the client's HttpUtility parses and rebuilds query
 * strings, and how model classes read server JSON.
 */
using System;
using Landedor.ApiClient;
using Landedor.ApiClient.Internal;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TellaLor.Tests
{
    public class ApiClientRulesTests
    {
        [Fact]
        public void ApiConfigSwitchesHosts()
        {
            string setting = Environment.GetEnvironmentVariable("LANDEDOR_BASE_URL");
            try
            {
                // The variable is cleared so Fetch gives the built-in Dev hosts. It is
                // process-wide, so finally restores the earlier value for the rest of the run.
                Environment.SetEnvironmentVariable("LANDEDOR_BASE_URL", null);
                var config = new ApiConfig().Fetch(LandedorEnvironment.Dev);
                Assert.Equal(LandedorEnvironment.Dev, config.Environment);
                Assert.Equal("https://api.dev.example/", config.ApiBaseUrl);
                Assert.Equal("https://api.dev.example/identity/connect/authorize", config.ApiLoginBaseUrl);
                Assert.Equal("https://gateway.dev.example/", config.AzureApiBaseUrl);
                // Default still holds the production web host while Dev is the fetched
                // environment.
                Assert.Equal("https://web.production.example/", config.Default.WebBaseUrl);
                // Fetching for None still gives a LogOutUrl, and the next line checks that this
                // call leaves Environment at Dev.
                Assert.Equal("logout.aspx", config.Fetch(LandedorEnvironment.None).LogOutUrl);
                Assert.Equal(LandedorEnvironment.Dev, config.Environment);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANDEDOR_BASE_URL", setting);
            }
        }

        [Theory]
        [InlineData("https://acme.example/some/page?x=1", true)]
        [InlineData("about:blank", false)]
        [InlineData("acme.example", false)]
        public void BaseUrlIsCheckedAndDerivedFromTheHost(string url, bool valid)
        {
            // Only a URL with scheme and host is valid, so "acme.example" and "about:blank" fail.
            // For a valid one, GetBaseUrl keeps scheme and host and drops path and query.
            Assert.Equal(valid, UrlUtilities.IsValidBaseUrl(url));
            if (valid)
            {
                Assert.Equal("https://acme.example/", UrlUtilities.GetBaseUrl(url));
            }
        }

        [Fact]
        public void QueryStringIsParsedIntoValues()
        {
            var values = HttpUtility.ParseQueryString("?e=Acme%20Co&wv=true&pc=&e=second");
            // Keys match in any case, and the indexer gives the first value of a repeated key,
            // while GetValues gives all of them in order.
            Assert.Equal("Acme Co", values["E"]);
            Assert.Equal(new[] { "Acme Co", "second" }, values.GetValues("e"));
            Assert.True(values.ContainsKey("pc"));
            Assert.Equal("", values["pc"]);
            Assert.False(values.ContainsKey("uid"));
            // Text without a leading question mark gives no keys. By contrast, "?debug" below
            // keeps a key that has no value.
            Assert.Empty(HttpUtility.ParseQueryString("abc"));

            values.Remove("e");
            // ToString writes the remaining pairs in order and keeps percent-encoding, as
            // "first%20name" shows.
            Assert.Equal("wv=true&pc=", values.ToString());
            Assert.Equal("debug&first%20name=Ann", HttpUtility.ParseQueryString("?debug&first%20name=Ann").ToString());
        }

        [Fact]
        public void ServerJsonIsReadIntoTheModel()
        {
            Model.Configure<TellaLor.Droid.TimeZoneService, TellaLor.Droid.ModelDataCleaner>();
            var level = Reward.FromJson(JObject.Parse("{\"fulfillment_date\":\"2024-05-01T12:00:00\",\"deadline_date\":\"2024-05-01T12:00:00\"}"));
            // Both dates come from the same text, so after the model's date handling they must be
            // equal.
            Assert.Equal(level.FulfillmentDate, level.DeadlineDate);

            var steps = UserChallenge.FromJson(JObject.Parse("{\"Actions\":[{\"Details\":{\"Data\":[{\"Date\":\"2024-05-01T00:00:00\",\"Value\":2500}]}}]}"));
            // GetTotalForDate adds the values tracked on the given day, so one entry of 2500 gives
            // 2500.
            Assert.Equal(2500, steps.GetTotalForDate(new DateTime(2024, 5, 1)));

            var team = UserChallenge.FromActivityTemplateJson(new UserChallenge(), JObject.Parse(
                "{\"id\":\"5f0c3a52-6b1e-4c1a-9d0e-2a7b8c9d0e1f\",\"team_size\":{\"max\":8},\"max_team_size\":8,\"min_team_size\":3}"));
            // min_team_size is read into TeamSizeMin even though team_size itself carries only a
            // max.
            Assert.Equal(3, team.TeamSizeMin);
        }
    }
}
