// Stand-in for the program's web site: plain HTML pages (branded sign-in, home, challenge, rewards,
// points download, devices, support with a photo upload, places near you, logout, single sign-on logout, robots.txt) with cookie sign-in.
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace LandedorServer
{
    public static class Web
    {
        const string TokenCookie = ".LandedorAccessToken";
        const string SessionCookie = ".Landedor";

        public static void Map(WebApplication app, State s)
        {
            app.MapGet("brandedlogin.aspx", (HttpContext c) => SignInPage(s, c.Request.Query["pc"], c.Request.Query["e"], c.Request.Query["wv"], null));
            app.MapPost("brandedlogin.aspx", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                var u = s.Users.FirstOrDefault(x => State.Is(x["user_name"], form["username"]) && (string)x["password"] == form["password"]);
                if (u == null)
                {
                    return SignInPage(s, form["pc"], form["e"], form["wv"], "Invalid user name or password");
                }
                var token = s.SignIn(u);
                c.Response.Cookies.Append(TokenCookie, token, new CookieOptions { Path = "/" });
                c.Response.Cookies.Append(SessionCookie, s.Session(token), new CookieOptions { Path = "/" });
                return Results.Redirect("home");
            });
            app.MapGet("home", (HttpContext c) => Signed(s, c, u => Page("Home",
                $"<p>Welcome, {H(u["user_name"])}</p><p>{(int)u["points"]} points</p>"
                + "<ul><li><a href=\"rewards/browse-rewards\">Rewards</a></li><li><a href=\"user/settings.aspx?tab=6\">Devices</a></li>"
                + $"<li><a href=\"Dashboard/Support\">Support</a></li><li><a href=\"landedor://ChallengePage/?challenge={State.Challenges(u).First()["Id"]}\">Today's challenge</a></li>"
                + "<li><a href=\"nearby\">Places near you</a></li><li><a href=\"rewards/points.csv\">Download your points</a></li><li><a href=\"logout.aspx\">Sign out</a></li></ul>")));
            app.MapGet("home/cid={id:int}", (HttpContext c, int id) => Signed(s, c, u => s.Challenge(u, id) is JsonObject ch ? Page((string)ch["Title"], (string)ch["HtmlDescription"]) : Results.NotFound()));
            app.MapGet("rewards/points.csv", (HttpContext c) => Signed(s, c, u => Results.File(Encoding.UTF8.GetBytes($"user,points\n{u["user_name"]},{u["points"]}\n"), "text/csv", "points.csv")));
            app.MapGet("rewards/browse-rewards", (HttpContext c) => Signed(s, c, u => Page("Rewards",
                $"<p>{(int)u["points"]} points</p><ul>" + string.Concat(s.Levels.Select(l =>
                    $"<li>{H(l["name"])}: {H(l["reward_text"])} ({l["from_points"]}-{l["to_points"]} points)"
                    + ((int)u["points"] >= (int)l["to_points"] ? " complete" : "")
                    + (u["claimed"][l["level_order"].ToString()] is JsonNode claim ? $" claimed, gift code {H(claim["gift_code"])}" : "") + "</li>")) + "</ul>")));
            app.MapGet("user/settings.aspx", (HttpContext c) => Signed(s, c, u => Page("Devices",
                "<ul>" + string.Concat(u["devices"].AsArray().Select(d =>
                    $"<li>{H(d["name"])}: {((int)d["connectstatus"] == 1 ? "connected" : "not connected")}</li>")) + "</ul>"
                + "<p><a href=\"intent://connect#Intent;scheme=tracker;package=com.example.tracker;end\">Get the tracker app</a></p>")));
            app.MapGet("Dashboard/Support", (HttpContext c) => Signed(s, c, u => SupportPage(s, u)));
            app.MapPost("Dashboard/Support", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                var photo = form.Files["photo"];
                return Signed(s, c, u =>
                {
                    u["support_message"] = $"{form["note"]} ({(photo == null ? "no screenshot" : $"screenshot {photo.FileName}, {photo.Length} bytes")})";
                    return SupportPage(s, u);
                });
            });
            app.MapGet("nearby", (HttpContext c) => Signed(s, c, u => c.Request.Query["location"] is var at && at.Count == 0
                ? Page("Places near you", "<form action=\"nearby\"><input type=\"hidden\" name=\"location\"></form><script>var f = document.forms[0];"
                    + " navigator.geolocation.getCurrentPosition(p => { f.elements.location.value = p.coords.latitude + ',' + p.coords.longitude; f.submit(); }, () => f.submit());</script>")
                : string.IsNullOrEmpty(at) ? Page("Location not shared", "<p>Share your location to see places near you.</p>") : Page($"Places near {at}", "<p>Gyms and parks</p>")));
            app.MapGet("logout.aspx", (HttpContext c) =>
            {
                s.SignOut(Token(c), c.Request.Cookies[SessionCookie]);
                c.Response.Cookies.Delete(TokenCookie, new CookieOptions { Path = "/" });
                c.Response.Cookies.Delete(SessionCookie, new CookieOptions { Path = "/" });
                return Page("Signed out", "<p>You are signed out.</p><p><a href=\"brandedlogin.aspx\">Sign in</a></p>");
            });
            app.MapGet("sso.aspx", (HttpContext c) =>
            {
                s.SignOut(c.Request.Query["token"], null);
                return Page("Signed out", "<p>Your single sign-on session has ended.</p>");
            });
            app.MapGet("robots.txt", () => Results.Text("User-agent: *\nDisallow: /api/\n", "text/plain"));
        }

        static IResult SupportPage(State s, JsonObject u) => Page(u["support_message"] is JsonNode m ? $"Support - sent: {(string)m}" : "Support",
            $"<p>Write to <a href=\"mailto:{H(s.Employer(u)["emailreplyaddress"])}\">{H(s.Employer(u)["emailreplyaddress"])}</a> or call <a href=\"tel:+15550100\">+1 555 0100</a>.</p>"
            + "<form method=\"post\" enctype=\"multipart/form-data\"><label>Message <input type=\"text\" name=\"note\"></label>"
            + "<label>Screenshot <input type=\"file\" name=\"photo\" accept=\"image/*\"></label><button type=\"submit\">Send</button></form>");

        static IResult SignInPage(State s, string pc, string e, string wv, string error)
        {
            var employer = s.Employers.FirstOrDefault(x => State.Is(x["groupcode"], pc) || State.Is(x["employername"], e));
            var name = employer == null ? "Landedor" : (string)employer["employername"];
            return Page(name + " - Sign in",
                (error == null ? "" : $"<p class=\"error\">{error}</p>")
                + "<form method=\"post\">"
                + $"<input type=\"hidden\" name=\"pc\" value=\"{H(pc)}\"><input type=\"hidden\" name=\"e\" value=\"{H(e)}\"><input type=\"hidden\" name=\"wv\" value=\"{H(wv)}\">"
                + "<label>User name <input type=\"text\" name=\"username\"></label>"
                + "<label>Password <input type=\"password\" name=\"password\"></label>"
                + "<button type=\"submit\">Sign in</button></form>");
        }

        /// <summary>The cookie token, also in the form the app writes back ("AccessToken=TOKEN").</summary>
        static string Token(HttpContext c) => c.Request.Cookies[TokenCookie]?.Replace("AccessToken=", "");

        static IResult Signed(State s, HttpContext c, System.Func<JsonObject, IResult> page)
        {
            var token = Token(c);
            var session = c.Request.Cookies[SessionCookie];
            if (token != null && s.Tokens.TryGetValue(token, out var u) || session != null && s.Sessions.TryGetValue(session, out u))
            {
                return page(u);
            }
            return Results.Redirect("/brandedlogin.aspx");
        }

        static string H(object text) => WebUtility.HtmlEncode(text?.ToString());

        static IResult Page(string title, string body) => Results.Content(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{H(title)}</title></head><body><h1>{H(title)}</h1>{body}</body></html>",
            "text/html; charset=utf-8");
    }
}
