// Stand-in for the program's server: its in-memory state, seeded from seed.json (employers,
// users, their challenges, activity feeds, rewards, devices, sign-in tokens, pixel records).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace LandedorServer
{
    public class State
    {
        public readonly JsonObject Seed;
        public readonly string BaseUrl;
        public readonly List<JsonObject> Employers;
        public readonly List<JsonObject> Users;
        public readonly Dictionary<string, JsonObject> Tokens = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, JsonObject> Sessions = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, string> TokenSessions = new Dictionary<string, string>();
        public readonly Dictionary<int, List<JsonObject>> Feeds = new Dictionary<int, List<JsonObject>>();
        public readonly JsonArray Pixels = new JsonArray();
        public readonly List<Fault> Faults = new List<Fault>();
        public int NextId = 1000;

        public State(string seedJson, string baseUrl)
        {
            Seed = JsonNode.Parse(seedJson).AsObject();
            BaseUrl = baseUrl;
            Employers = Seed["employers"].AsArray().Select(e => e.AsObject()).ToList();
            Users = Seed["users"].AsArray().Select(u => u.AsObject()).ToList();
            foreach (var u in Users)
            {
                var joined = u["joined"].AsArray().Select(j => (int)j).ToList();
                u["challenges"] = Seed["challenges"].DeepClone();
                u["devices"] = Seed["devices"].DeepClone();
                u["claimed"] = new JsonObject();
                u["avatar"] ??= (string)Seed["avatar"];
                u["tracking_last_entry_date"] ??= "";
                foreach (var c in Challenges(u))
                {
                    c["Status"] = joined.Contains((int)c["Id"]) ? 2 : 1;
                    Recompute(u, c);
                }
            }
        }

        public static IEnumerable<JsonObject> Challenges(JsonObject u) => u["challenges"].AsArray().Select(c => c.AsObject());

        public static bool Is(JsonNode n, string s) => string.Equals((string)n, s, StringComparison.OrdinalIgnoreCase);

        public static string Now() => DateTime.UtcNow.ToString("s");

        public static string NewCode(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        /// <summary>"True"/"False" count as 1/0; numbers are read with '.' or ',' as decimal mark.</summary>
        public static double Num(string v) => bool.TryParse(v, out var b) ? (b ? 1 : 0)
            : double.TryParse(v?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        public JsonObject Employer(JsonObject u) => Employers.First(e => Is(e["groupcode"], (string)u["groupcode"]));

        public JsonObject Challenge(JsonObject u, int id) => Challenges(u).FirstOrDefault(c => (int)c["Id"] == id);

        public List<JsonObject> Feed(int id) => Feeds.TryGetValue(id, out var f) ? f : Feeds[id] = new List<JsonObject>();

        /// <summary>Each upload gives the avatar a new URL, so a client shows the new picture.</summary>
        public string AvatarUrl(JsonObject u) => BaseUrl + "images/avatar/" + Uri.EscapeDataString((string)u["user_name"]) + "?size=large" + (u["avatar_v"] == null ? "" : "&v=" + u["avatar_v"]);

        public IEnumerable<JsonObject> Levels => Seed["rewards"].AsArray().Select(l => l.AsObject()).OrderBy(l => (int)l["level_order"]);

        /// <summary>The highest level whose from_points the user has reached.</summary>
        public JsonObject Level(int points) => Levels.LastOrDefault(l => points >= (int)l["from_points"]) ?? Levels.First();

        /// <summary>Where sign-ins are kept, so that a signed-in user stays signed in when the server starts again.</summary>
        public string SessionsFile;

        public void LoadSessions(string file)
        {
            SessionsFile = file;
            if (System.IO.File.Exists(file))
            {
                foreach (var (token, pair) in JsonNode.Parse(System.IO.File.ReadAllText(file)).AsObject())
                {
                    var u = Users.FirstOrDefault(x => Is(x["user_name"], (string)pair["user"]));
                    if (u != null)
                    {
                        (Tokens[token], TokenSessions[token], Sessions[(string)pair["session"]]) = (u, (string)pair["session"], u);
                    }
                }
            }
        }

        void SaveSessions()
        {
            var sessions = new JsonObject();
            foreach (var (token, u) in Tokens)
            {
                sessions[token] = new JsonObject { ["user"] = (string)u["user_name"], ["session"] = TokenSessions[token] };
            }
            System.IO.File.WriteAllText(SessionsFile, sessions.ToJsonString());
        }

        /// <summary>Issues a new bearer token and a linked web session value for the user.</summary>
        public string SignIn(JsonObject u)
        {
            var token = NewCode(24);
            Tokens[token] = u;
            Session(token);
            SaveSessions();
            return token;
        }

        public string Session(string token)
        {
            if (!TokenSessions.TryGetValue(token, out var session))
            {
                session = NewCode(32);
                TokenSessions[token] = session;
                Sessions[session] = Tokens[token];
            }
            return session;
        }

        public void SignOut(string token, string session)
        {
            if (token != null && TokenSessions.Remove(token, out var linked))
            {
                Sessions.Remove(linked);
            }
            if (token != null)
            {
                Tokens.Remove(token);
            }
            if (session != null)
            {
                Sessions.Remove(session);
            }
            SaveSessions();
        }

        /// <summary>Sets the fields that follow from status and the feed: progress, daily totals,
        /// last tracked date, comment count and the action button.</summary>
        public void Recompute(JsonObject u, JsonObject c)
        {
            var feed = Feed((int)c["Id"]);
            var mine = feed.Where(i => Is(i["User"], (string)u["user_name"])).ToList();
            c["Progress"] = new JsonArray(new JsonObject
            {
                ["Start"] = (string)c["StartDate"],
                ["End"] = (string)c["EndDate"],
                ["Value"] = mine.Sum(i => Num((string)i["Value"])),
                ["TeamValue"] = 0
            });
            c["LastTrackedDate"] = mine.Select(i => (string)i["Date"]).DefaultIfEmpty("").Max();
            c["CommentsCount"] = feed.Sum(i => i["Comments"].AsArray().Count);
            var daily = mine.GroupBy(i => (string)i["Date"]).OrderBy(g => g.Key)
                .Select(g => (JsonNode)new JsonObject { ["Date"] = g.Key, ["Value"] = g.Sum(i => Num((string)i["Value"])) });
            c["Actions"] = new JsonArray(((int)c["Status"] & 2) != 0
                ? new JsonObject { ["Type"] = "Tracker", ["Text"] = "Track", ["Details"] = new JsonObject { ["Data"] = new JsonArray(daily.ToArray()) } }
                : new JsonObject { ["Type"] = "JoinChallenge", ["Text"] = "Join" });
        }

        public class Fault
        {
            public string Path;
            public int Status;
            public int Count;
            public string Body;
        }
    }
}
