// Stand-in for the program's server: the REST API that Landedor.ApiClient calls (challenges,
// tracking, rewards, devices, profile, branding, employer, feedback), answered from and changing
// State; plus pixel records and test fault injection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace LandedorServer
{
    public static class Api
    {
        static readonly StringComparison Nocase = StringComparison.OrdinalIgnoreCase;

        public static void Map(WebApplication app, State s)
        {
            var gate = new SemaphoreSlim(1);
            app.Use(async (c, next) =>
            {
                await gate.WaitAsync();
                try
                {
                    var path = c.Request.Path.Value.TrimStart('/');
                    var fault = s.Faults.FirstOrDefault(f => f.Path.Equals(path, Nocase));
                    if (fault != null)
                    {
                        if (--fault.Count <= 0)
                        {
                            s.Faults.Remove(fault);
                        }
                        c.Response.StatusCode = fault.Status;
                        await c.Response.WriteAsync(fault.Body ?? "");
                        return;
                    }
                    var auth = c.Request.Headers.Authorization.ToString();
                    var token = auth.StartsWith("Bearer ", Nocase) ? auth.Substring(7).Trim() : null;
                    if (token != null && s.Tokens.TryGetValue(token, out var user))
                    {
                        c.Items["user"] = user;
                        c.Items["token"] = token;
                    }
                    else if (NeedsAuth(path.ToLowerInvariant()))
                    {
                        c.Response.StatusCode = 401;
                        return;
                    }
                    await next();
                }
                catch (BadHttpRequestException e)
                {
                    c.Response.StatusCode = e.StatusCode;
                }
                finally
                {
                    gate.Release();
                }
            });

            app.MapPost("_test/fault", async (HttpContext c) =>
            {
                var b = await Body(c);
                s.Faults.Add(new State.Fault { Path = ((string)b["path"] ?? "").TrimStart('/'), Status = (int?)b["status"] ?? 500, Count = (int?)b["count"] ?? 1, Body = (string)b["body"] });
                return Ok(true);
            });
            app.MapPost("api/pixel", async (HttpContext c) =>
            {
                var b = await Body(c);
                b["received"] = State.Now();
                s.Pixels.Add(b);
                return Ok(true);
            });
            app.MapGet("api/pixel", () => Json(s.Pixels));

            app.MapGet("api/groupcode/{code}", (string code) =>
            {
                var e = s.Employers.FirstOrDefault(x => State.Is(x["groupcode"], code));
                return e == null ? Results.NotFound() : Ok(new JsonObject
                {
                    ["employername"] = (string)e["employername"],
                    ["sign_in_page_url"] = (string)e["sign_in_page_url"],
                    ["emailreplyaddress"] = (string)e["emailreplyaddress"],
                    ["ccsupportemailenabled"] = (bool)e["ccsupportemailenabled"],
                    ["is_dual_login"] = (bool)e["is_dual_login"],
                    ["is_sso"] = (bool)e["is_sso"],
                    ["single_sign_out_enabled"] = (bool)e["single_sign_out"],
                    ["domain_name"] = s.BaseUrl
                });
            });
            app.MapGet("api/cslogin", (HttpContext c) =>
                Results.Text($"\".Landedor={s.Session((string)c.Items["token"])}; path=/\"", "application/json"));
            app.MapGet("api/user/features/{name}", (HttpContext c, string name) =>
            {
                var e = s.Employer(U(c));
                var on = name.Equals("LandedorONEIntegration", Nocase) ? (bool)e["migrated"]
                    : Flag(U(c)["features"], name) ?? Flag(e["features"], name) ?? false;
                return Results.Text(on ? "true" : "false", "application/json");
            });
            app.MapGet("api/profile", (HttpContext c) =>
            {
                var u = U(c);
                return Ok(new JsonObject
                {
                    ["me"] = new JsonObject
                    {
                        ["user_name"] = (string)u["user_name"],
                        ["email"] = (string)u["email"],
                        ["avatar_url"] = s.AvatarUrl(u),
                        ["points"] = (int)u["points"],
                        ["points_from_recommendations"] = (int)u["points_from_recommendations"],
                        ["max_points_from_recommendations"] = (int)u["max_points_from_recommendations"],
                        ["tracking_last_entry_date"] = (string)u["tracking_last_entry_date"],
                        ["community_enabled"] = (bool)u["community_enabled"],
                        ["token"] = (bool)s.Employer(u)["is_sso"] ? (string)c.Items["token"] : null
                    },
                    ["connected_devices"] = Arr(u["devices"].AsArray().Where(d => (int)d["connectstatus"] == 1))
                });
            });
            app.MapPost("api/profile/avatar", async (HttpContext c) =>
            {
                var b = await Body(c);
                try
                {
                    Convert.FromBase64String((string)b["EncodedString"] ?? "");
                }
                catch (FormatException)
                {
                    return Results.BadRequest();
                }
                U(c)["avatar"] = (string)b["EncodedString"];
                U(c)["avatar_v"] = ((int?)U(c)["avatar_v"] ?? 0) + 1;
                return Results.Json(s.AvatarUrl(U(c)));
            });
            app.MapGet("images/{**path}", (string path) =>
            {
                var u = path.StartsWith("avatar/", Nocase) ? s.Users.FirstOrDefault(x => State.Is(x["user_name"], path.Substring(7))) : null;
                if (u == null && path.StartsWith("avatar/", Nocase))
                {
                    return Results.NotFound();
                }
                var bytes = Convert.FromBase64String((string)(u?["avatar"] ?? s.Seed["avatar"]));
                return Results.Bytes(bytes, bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' ? "image/png" : "image/jpeg");
            });
            app.MapGet("api/branding", (HttpContext c) => Ok(s.Employer(U(c))["branding"]));
            app.MapGet("information/api/user/consents", (HttpContext c) =>
            {
                var list = U(c)["consents"].AsArray();
                return list.Count == 0 ? Results.NoContent() : Json(new JsonObject { ["count"] = list.Count, ["consents"] = list.DeepClone() });
            });

            // Challenges.
            app.MapGet("api/activities", (HttpContext c) =>
            {
                int types = Q(c, "types"), status = Q(c, "status");
                return Ok(Arr(State.Challenges(U(c)).Where(x => x["Hidden"] == null
                    && (types == 0 || ((int)x["Type"] & types) != 0) && (status == 0 || ((int)x["Status"] & status) != 0))));
            });
            app.MapGet("api/activity/{id:int}", (HttpContext c, int id) =>
                s.Challenge(U(c), id) is JsonObject ch ? Ok(Arr(new[] { ch })) : Results.NotFound());
            app.MapPost("api/activity/{id:int}/{action}", async (HttpContext c, int id, string action) =>
            {
                var b = await Body(c);
                var ch = s.Challenge(U(c), id);
                if (ch == null || !new[] { "join", "leave", "hide" }.Contains(action.ToLowerInvariant()))
                {
                    return Results.NotFound();
                }
                if (action.Equals("hide", Nocase))
                {
                    ch["Hidden"] = true;
                }
                else
                {
                    var join = action.Equals("join", Nocase);
                    ch["Status"] = join ? 2 : 1;
                    ch["PrivacyFlag"] = join ? (int?)b["PrivacyFlag"] ?? 0 : 0;
                    ch.Remove("Hidden");
                }
                s.Recompute(U(c), ch);
                return Ok(new JsonObject { ["Item"] = ch.DeepClone() });
            });
            app.MapPut("api/activity/{id:int}/settings", (HttpContext c, int id) =>
            {
                var ch = s.Challenge(U(c), id);
                if (ch == null)
                {
                    return Results.NotFound();
                }
                ch["PrivacyFlag"] = Q(c, "privacyflag");
                return Ok(true);
            });
            app.MapPost("survey/activities/provisionactivity", async (HttpContext c) =>
            {
                var b = await Body(c);
                var ch = s.Seed["newchallenge"].DeepClone().AsObject();
                var id = s.Users.SelectMany(State.Challenges).Max(x => (int)x["Id"]) + 1;
                ch["Id"] = id;
                ch["Guid"] = (string)b["id"];
                ch["Status"] = 2;
                ch["StartDate"] = DateTime.UtcNow.Date.ToString("s");
                ch["EndDate"] = DateTime.UtcNow.Date.AddDays(30).ToString("s");
                s.Recompute(U(c), ch);
                U(c)["challenges"].AsArray().Add(ch);
                return Json(new JsonObject { ["challenge_id"] = id });
            });
            app.MapGet("api/activity/{id:int}/leaderboard", (HttpContext c, int id) =>
            {
                if (s.Challenge(U(c), id) == null)
                {
                    return Results.NotFound();
                }
                var entries = s.Feed(id).GroupBy(i => (string)i["User"]).Select(g => new { User = g.Key, Score = g.Sum(i => State.Num((string)i["Value"])), Last = g.Max(i => (string)i["Date"]) })
                    .OrderByDescending(x => x.Score).Select((x, n) => new JsonObject
                    {
                        ["Score"] = x.Score,
                        ["Rank"] = n + 1,
                        ["DisplayName"] = x.User,
                        ["IsUpdated"] = false,
                        ["AvatarUrl"] = s.BaseUrl + "images/avatar/" + Uri.EscapeDataString(x.User) + "?size=large",
                        ["TrackingLastEntryDate"] = x.Last
                    }).ToList();
                return Ok(new JsonObject
                {
                    ["Leaderboard"] = new JsonObject
                    {
                        ["MyEntry"] = entries.FirstOrDefault(x => State.Is(x["DisplayName"], (string)U(c)["user_name"]))?.DeepClone() ?? new JsonObject(),
                        ["LeaderboardEntries"] = Arr(entries),
                        ["LastUpdatedTime"] = State.Now(),
                        ["DoesUserHaveTagValue"] = false
                    },
                    ["AvailableLeaderboardTypes"] = new JsonArray(new JsonObject { ["TypeName"] = "Top20", ["DisplayText"] = "Top 20" })
                });
            });

            // Tracking, feed and comments.
            app.MapGet("api/activity/{id:int}/events", (HttpContext c, int id) =>
            {
                var me = (string)U(c)["user_name"];
                var filter = Q(c, "activity_filter");
                if (s.Challenge(U(c), id) == null)
                {
                    return Results.NotFound();
                }
                var items = Enumerable.Reverse(s.Feed(id)).Where(i => State.Is(i["User"], me) || (int)i["PrivacyFlag"] == 0)
                    .Where(i => filter != 1 || State.Is(i["User"], me)).Where(i => filter != 2 || i["Comments"].AsArray().Count > 0);
                return Ok(Arr(items.Skip((Math.Max(Q(c, "page"), 1) - 1) * 20).Take(20)));
            });
            app.MapPost("api/activity/{id:int}/event", async (HttpContext c, int id) =>
            {
                var u = U(c);
                var d = (await Body(c))["Details"] as JsonObject ?? new JsonObject();
                var ch = s.Challenge(u, id);
                if (ch == null)
                {
                    return Results.NotFound();
                }
                if (((int)ch["Status"] & 2) == 0)
                {
                    return Ok(null, "Tracking failed: the challenge is not joined");
                }
                var value = (string)d["Value"] ?? "0";
                var reward = ch["Reward"];
                var earned = State.Num(value) > 0 && (int?)reward?["Type"] == 0 ? int.Parse((string)reward["Value"]) : 0;
                var before = s.Level((int)u["points"]);
                var date = DateTime.TryParse((string)d["Date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t.ToString("s") : DateTime.UtcNow.Date.ToString("s");
                var item = new JsonObject
                {
                    ["Id"] = s.NextId++,
                    ["Activity"] = (string)ch["Title"],
                    ["Comments"] = new JsonArray(),
                    ["Sources"] = new JsonArray(),
                    ["Date"] = date,
                    ["PrivacyFlag"] = (int)ch["PrivacyFlag"],
                    ["Timestamp"] = (string)d["Timestamp"] ?? State.Now(),
                    ["Type"] = (string)d["Type"],
                    ["Unit"] = (string)d["Unit"],
                    ["User"] = (string)u["user_name"],
                    ["Value"] = value,
                    ["Comment"] = (string)d["Comment"],
                    ["Points"] = earned
                };
                s.Feed(id).Add(item);
                u["points"] = (int)u["points"] + earned;
                u["tracking_last_entry_date"] = date;
                if (earned > 0)
                {
                    u["pointshistory"].AsArray().Insert(0, new JsonObject
                    {
                        ["incentiveeventid"] = id,
                        ["eventname"] = (string)ch["Title"],
                        ["points"] = earned.ToString("N0", CultureInfo.InvariantCulture),
                        ["timestamp"] = State.Now(),
                        ["activityid"] = (int)item["Id"]
                    });
                }
                s.Recompute(u, ch);
                var level = s.Level((int)u["points"]);
                var messages = new JsonArray();
                if (earned > 0)
                {
                    messages.Add(new JsonObject { ["MessageType"] = 1, ["MessageText"] = $"You earned {earned} points" });
                }
                if (level != before)
                {
                    messages.Add(new JsonObject { ["MessageType"] = 2, ["MessageText"] = $"You reached {level["name"]}" });
                }
                return Ok(new JsonObject
                {
                    ["TrackingActionFeedback"] = new JsonObject
                    {
                        ["ActivityId"] = (int)item["Id"],
                        ["TotalPointsEarned"] = earned,
                        ["CurrentState"] = new JsonObject
                        {
                            ["Points"] = (int)u["points"],
                            ["LevelName"] = (string)level["name"],
                            ["LevelOrder"] = (int)level["level_order"],
                            ["LevelChanged"] = level != before,
                            ["SubgroupName"] = "",
                            ["TargetedLevelId"] = ((int)level["level_order"]).ToString()
                        },
                        ["Messages"] = messages
                    },
                    ["Item"] = ch.DeepClone()
                });
            });
            app.MapDelete("api/activity/{id:int}/event/{eventId:int}", (HttpContext c, int id, int eventId) =>
            {
                var u = U(c);
                var ch = s.Challenge(u, id);
                var item = s.Feed(id).FirstOrDefault(i => (int)i["Id"] == eventId && State.Is(i["User"], (string)u["user_name"]));
                if (ch == null || item == null)
                {
                    return Results.NotFound();
                }
                s.Feed(id).Remove(item);
                u["points"] = (int)u["points"] - (int)item["Points"];
                var history = u["pointshistory"].AsArray();
                history.Remove(history.FirstOrDefault(h => (int?)h["activityid"] == eventId));
                s.Recompute(u, ch);
                return Ok(eventId);
            });
            app.MapPost("api/activity/{id:int}/comment", async (HttpContext c, int id) =>
            {
                var d = (await Body(c))["Details"] as JsonObject ?? new JsonObject();
                var item = s.Feed(id).FirstOrDefault(i => (int)i["Id"] == ((int?)d["ActivityId"] ?? 0));
                if (s.Challenge(U(c), id) == null || item == null)
                {
                    return Results.NotFound();
                }
                var commentId = s.NextId++;
                item["Comments"].AsArray().Add(new JsonObject
                {
                    ["Id"] = commentId,
                    ["Date"] = State.Now(),
                    ["PrivacyFlag"] = 0,
                    ["Timestamp"] = State.Now(),
                    ["Type"] = "Comment",
                    ["User"] = (string)U(c)["user_name"],
                    ["Value"] = (string)d["Value"]
                });
                s.Recompute(U(c), s.Challenge(U(c), id));
                return Ok(new JsonObject { ["Token"] = new JsonObject { ["Id"] = commentId } });
            });
            app.MapDelete("api/activity/{itemId:int}/comment/{commentId:int}", (HttpContext c, int itemId, int commentId) =>
            {
                var feed = s.Feeds.FirstOrDefault(f => f.Value.Any(i => (int)i["Id"] == itemId));
                var comments = feed.Value?.First(i => (int)i["Id"] == itemId)["Comments"].AsArray();
                var comment = comments?.FirstOrDefault(x => (int)x["Id"] == commentId && State.Is(x["User"], (string)U(c)["user_name"]));
                if (comment == null)
                {
                    return Results.NotFound();
                }
                comments.Remove(comment);
                if (s.Challenge(U(c), feed.Key) is JsonObject ch)
                {
                    s.Recompute(U(c), ch);
                }
                return Ok(commentId);
            });

            // Rewards.
            app.MapGet("api/rewards/levels", (HttpContext c) => Ok(new JsonArray(s.Levels.Select(l => (JsonNode)Reward(U(c), l)).ToArray())));
            app.MapGet("api/rewards/pointshistory", (HttpContext c) => Ok(U(c)["pointshistory"]));
            app.MapGet("api/rewards/abouttheprogram", (HttpContext c) => Ok(s.Employer(U(c))["about"]));
            app.MapPost("api/rewards/claim/{order:int}", (HttpContext c, int order) =>
            {
                var u = U(c);
                var level = s.Levels.FirstOrDefault(l => (int)l["level_order"] == order);
                if (level == null)
                {
                    return Results.NotFound();
                }
                if ((int)u["points"] < (int)level["to_points"])
                {
                    return Ok(new JsonArray(), "Claim failed: the level is not complete");
                }
                var claimed = u["claimed"].AsObject();
                if (claimed[order.ToString()] == null)
                {
                    claimed[order.ToString()] = new JsonObject { ["gift_code"] = "GIFT-" + State.NewCode(6).ToUpperInvariant(), ["date"] = State.Now() };
                }
                return Ok(new JsonArray(new JsonObject { ["level_order"] = order, ["gift_code"] = (string)claimed[order.ToString()]["gift_code"] }));
            });
            app.MapGet("api/user/outcomesprogram", (HttpContext c) => Json(s.Employer(U(c))["outcomes"]));

            // Devices.
            app.MapGet("api/devices", (HttpContext c) => Ok(new JsonObject { ["status"] = "OK", ["devices"] = U(c)["devices"].DeepClone() }));
            app.MapPost("api/devices/{source}/{action}", (HttpContext c, string source, string action) =>
            {
                var device = U(c)["devices"].AsArray().FirstOrDefault(d => State.Is(d["source"], source));
                var connect = action.Equals("connect", Nocase);
                if (device == null || !connect && !action.Equals("disconnect", Nocase))
                {
                    return Results.NotFound();
                }
                device["connectstatus"] = connect ? 1 : 0;
                if (connect)
                {
                    device["lastsyncdate"] = State.Now();
                }
                return Ok(new JsonObject { ["DeviceActionFeedback"] = connect ? "Connected" : "Disconnected" });
            });
            app.MapGet("api/devices/getvalidicidentity", (HttpContext c) => Json(new JsonObject
            {
                ["ValidicId"] = "validic-" + (string)U(c)["user_name"],
                ["ValidicOrgId"] = "org-" + (string)U(c)["groupcode"],
                ["AccessToken"] = (string)c.Items["token"]
            }));

            // Featured activities, learning, recommendations, feedback.
            app.MapGet("api/featuredactivities", (HttpContext c) => Json(new JsonArray(s.Seed["featured"].AsArray().Select(f =>
            {
                var o = f.DeepClone().AsObject();
                o["joined"] = s.Challenge(U(c), (int)f["challenge_id"]) is JsonObject ch && ((int)ch["Status"] & 2) != 0;
                return (JsonNode)o;
            }).ToArray())));
            app.MapGet("api/TalksByNames", (HttpContext c) =>
            {
                var names = c.Request.Query["names"].ToString().Split(',');
                return Json(Arr(s.Seed["talks"].AsArray().Where(t => names.Contains((string)t["UrlName"], StringComparer.OrdinalIgnoreCase))));
            });
            app.MapGet("recommendations/activities", (HttpContext c) =>
                Json(Arr(s.Seed["recommendations"].AsArray().Take(Q(c, "count") > 0 ? Q(c, "count") : 3))));
            foreach (var path in new[] { "recommendations/feedback", "survey/recommendations/feedback" })
            {
                app.MapPost(path, async (HttpContext c) =>
                {
                    var b = await Body(c);
                    b["user_id"] ??= (string)U(c)["user_name"];
                    s.Seed["feedback"].AsArray().Add(b);
                    return Ok(b);
                });
                app.MapGet(path, (HttpContext c) =>
                {
                    var found = s.Seed["feedback"].AsArray().LastOrDefault(f => (string)f["recommendation_id"] == c.Request.Query["id"].ToString());
                    return found == null ? Results.NoContent() : Json(found);
                });
            }
        }

        static JsonObject Reward(JsonObject u, JsonObject level)
        {
            int points = (int)u["points"], from = (int)level["from_points"], to = (int)level["to_points"];
            var claim = u["claimed"][((int)level["level_order"]).ToString()];
            var done = points >= to;
            var r = level.DeepClone().AsObject();
            r["status"] = done ? 3 : points >= from ? 2 : 1;
            r["percent_completed"] = done ? 100 : points >= from ? (points - from) * 100.0 / (to - from) : 0;
            r["are_prerequisite_required"] = false;
            r["is_in_warning"] = false;
            r["level_completion_date"] = "";
            r["gift_code"] = (string)claim?["gift_code"] ?? "";
            r["fulfillment_date"] = (string)claim?["date"] ?? "";
            r["is_reward_issued"] = claim != null;
            r["deadline_date"] = "";
            r["is_reward_earned"] = done;
            r["is_reward_claimable"] = done && claim == null;
            r["reward_deadline_status"] = 0;
            return r;
        }

        /// <summary>Paths of the REST API need a known bearer token; group code and pixel do not.</summary>
        static bool NeedsAuth(string path) =>
            new[] { "api/", "survey/", "recommendations/", "information/" }.Any(path.StartsWith)
            && !path.StartsWith("api/groupcode/") && path != "api/pixel";

        static JsonObject U(HttpContext c) => (JsonObject)c.Items["user"];

        static int Q(HttpContext c, string key) => int.TryParse(c.Request.Query[key], out var v) ? v : 0;

        static bool? Flag(JsonNode features, string name) =>
            (bool?)features?.AsObject().FirstOrDefault(f => f.Key.Equals(name, Nocase)).Value;

        static JsonArray Arr(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i?.DeepClone()).ToArray());

        static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Json(JsonNode node) => Results.Text(node?.ToJsonString(Relaxed) ?? "null", "application/json");

        static IResult Ok(JsonNode data, string message = "Success") =>
            Json(new JsonObject { ["Data"] = data?.DeepClone(), ["Message"] = message });

        /// <summary>The request body as a JSON object; an empty body gives an empty object and
        /// anything else that is not an object answers 400.</summary>
        static async Task<JsonObject> Body(HttpContext c)
        {
            var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) || text.Trim() == "\"\"" ? new JsonObject() : JsonNode.Parse(text).AsObject();
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NullReferenceException)
            {
                throw new BadHttpRequestException("The body is not a JSON object");
            }
        }
    }
}
