using System;
using Landedor.ApiClient;
using Landedor.ApiClient.Internal;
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
                Environment.SetEnvironmentVariable("LANDEDOR_BASE_URL", null);
                var config = new ApiConfig().Fetch(LandedorEnvironment.Dev);
                Assert.Equal(LandedorEnvironment.Dev, config.Environment);
                Assert.Equal("https://api.dev.example/", config.ApiBaseUrl);
                Assert.Equal("https://gateway.dev.example/", config.AzureApiBaseUrl);
                Assert.Equal("https://web.production.example/", config.Default.WebBaseUrl);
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
            Assert.Equal("Acme Co", values["E"]);
            Assert.Equal(new[] { "Acme Co", "second" }, values.GetValues("e"));
            Assert.True(values.ContainsKey("pc"));
            Assert.Equal("", values["pc"]);
            Assert.False(values.ContainsKey("uid"));
            Assert.Empty(HttpUtility.ParseQueryString("abc"));

            values.Remove("e");
            Assert.Equal("wv=true&pc=", values.ToString());
        }
    }
}
