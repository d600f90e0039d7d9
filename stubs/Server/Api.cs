// Stand-in of the game's server: the endpoints of the old API ("api/...") and the new API ("panel/...",
// "unity/..."), in the shapes the game's Session, Api/*.cs and PuzzleManager parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SorobanServer
{
    public partial class StandInServer
    {
        Reply Route(Request r)
        {
            switch (r.Path)
            {
                case "": return Json(new JObject { ["server"] = "soroban stand-in" });
                case "_state": return Json(state);

                // ----- old API -----
                case "api/authorization": return OldLogin(r);
                case "api/profile-select":
                    JObject selected = grants.TryGetValue(r["token"] ?? "", out Grant g) && g.Kind == "login-old" ? g.User : throw new ApiError(401, "Not find user");
                    return Json(new JObject { ["token"] = SignIn("old", selected).Key, ["error"] = "" });
                case "api/getMessage": return Json(new JObject { ["text"] = r["token"] == "GUEST" ? "" : Message(OldUser(r)) }); // a guest has no group
                case "api/getDedSeq":
                case "api/getFlashSeq": return OldSequence(r);
                case "api/getMultSeq": return OldMultSequence(r);
                case "api/accessOlympiad": return Json(new JObject { ["status"] = (string)OldUser(r)["role"] == "student" ? 1 : 0 });
                case "api/getTopicDigits":
                    JObject user = OldUser(r);
                    return user["topic"] == null ? Json("{}") : Json(new JObject { ["topic"] = user["topic"].ToString(), ["digits"] = user["digits"].ToString() });
                case "api/loadHW":
                case "api/loadMultHW": return ManualHomework(r);
                case "api/getAutoHWMap": return AutoHomeworkMap(OldUser(r));
                case "api/getAutoHWSet": return AutoHomeworkSet(r);
                case "api/writeStat":
                case "api/writeMultStat":
                case "api/writeAutoHWStat": return WriteResult(r);
                case "api/saveOlympiadInfo": return SaveOlympiad(OldUser(r), r.Int("levelId", 0), r["correct_answer"], r["play_time"], Json(new JObject { ["status"] = true }));
                case "api/getOlympiadInfo": return Json(Ladder(OldUser(r), r.Int("levelId", 0)));
                case "api/getStatNew":
                case "api/getMultStat": return OldStatistics(r);
                case "api/accessAr": return Json(new JObject { ["status"] = Puzzles(OldUser(r)).Count > 0 });
                case "api/current-card":
                    user = OldUser(r);
                    return user["current_card"] == null ? Json("{}") : Json(CardView(user, (string)user["current_card"]));
                case "api/card-info": return Json(CardView(OldUser(r), r["id"]));
                case "api/all-cards":
                    user = OldUser(r);
                    return Json(new JArray(Cards().Select(c => CardView(user, (string)c["id"]))));
                case "api/all-cards-student":
                    user = OldUser(r);
                    return Json(new JArray(Puzzles(user).Properties().Select(p => CardView(user, p.Name))));

                // ----- new API -----
                case "unity/getDedAsset": return Payload(new JObject { ["results"] = BundleLink(r, "ded") });
                case "unity/getStaticAsset": return Payload(new JObject { ["results"] = BundleLink(r, "static") });
                case "panel/auth/login": return Login(r);
                case "panel/auth/profile-selection": return ProfileSelection(r);
                case "panel/auth/resume": return Resume(r);
                case "panel/ar/access":
                    user = NewUser(r);
                    return Payload(new JObject { ["status"] = (bool?)user["ar_access"] ?? Puzzles(user).Count > 0, ["game_topic"] = user["game_topic"], ["digits"] = user["digits"] });
                case "panel/students/last-topic":
                    user = NewUser(r);
                    return Payload(new JObject { ["game_topic"] = user["game_topic"], ["digits"] = user["digits"], ["status"] = true });
                case "panel/user/stat": return Payload(new JObject { ["statistic"] = HomeworkStatistics(NewUser(r)) });
                case "panel/user/stat/simulator": return Payload(new JObject { ["statistic"] = SimulatorStatistics(NewUser(r)) });
                case "panel/user/arcard":
                    user = NewUser(r);
                    return Payload(new JObject { ["cardResponse"] = new JArray(Puzzles(user).Properties().Select(p => CardView(user, p.Name))) });
                case "panel/groups/getmessage": return Payload(new JObject { ["message"] = Message(NewUser(r)) });
                case "panel/homework/student": return r.Method == "GET" ? HomeworkList(NewUser(r)) : HomeworkDone(r);
                case "panel/student/cycleinfo": return CycleInfo(NewUser(r));
                case "panel/homework/getSequance": return HomeworkSequence(r);
                case "panel/homework/commit-seq": return Commit(r);
                case "panel/error/save":
                    grants.TryGetValue(r.Key, out g);
                    state.errors.Add(new JObject { ["id_error"] = r["id_error"], ["text_error"] = r["text_error"], ["user"] = g?.User?["id"], ["time"] = Now() });
                    return Payload(new JObject { ["results"] = "ok" });
                case "panel/olympiad/stat":
                    user = NewUser(r);
                    return r.Method == "GET" ? Payload(Ladder(user, r.Int("level_id", 0)))
                        : SaveOlympiad(user, r.Int("level_id", 0), r["answer_correct"], r["play_time"], Payload(new JObject { ["results"] = new JObject() }));
            }
            if (r.Path.StartsWith("bundles/"))
                return Bundle(r.Path.Substring("bundles/".Length));
            if (r.Path.StartsWith("cards/") && r.Path.EndsWith(".png"))
                return new Reply { ContentType = "image/png", Body = BlankPng(96, 64) };
            throw new ApiError(404, "Unknown endpoint /" + r.Path);
        }

        // ----- sign-in -----

        Reply OldLogin(Request r)
        {
            if (OlderThanLowest(r["app_version"]))
                return Json(new JObject { ["data"] = new JArray(), ["info"] = "old_app_version" });
            JObject account = Accounts("old_accounts").FirstOrDefault(a => (string)a["login"] == r["log"]) ?? throw new ApiError(401, "Wrong email");
            if ((string)account["password"] != Encoding.UTF8.GetString(Convert.FromBase64String(r["pwd"] ?? "")))
                throw new ApiError(401, "Wrong password");
            var users = new JArray();
            foreach (JObject u in account["users"])
            {
                // The user's token from the data file, exchanged for a session token by api/profile-select.
                grants[(string)u["token"]] = new Grant { Key = (string)u["token"], Kind = "login-old", User = u, Account = account };
                users.Add(Pick(u, "token", "name", "hw_type", "status", "role_id", "role", "notification", "id", "franch_email", "balance"));
            }
            return users.Count == 0 ? Json("{}") : Json(new JObject { ["data"] = users, ["info"] = "" });
        }

        Reply Login(Request r)
        {
            if (OlderThanLowest(r["version"]))
                throw new ApiError(400, "Your version is out of date");
            JObject account = Accounts("new_accounts").FirstOrDefault(a => string.Equals((string)a["email"], r["email"], StringComparison.OrdinalIgnoreCase))
                ?? throw new ApiError(401, "Wrong email");
            if ((string)account["password"] != Encoding.UTF8.GetString(Convert.FromBase64String(r["passwordHash"] ?? "")))
                throw new ApiError(401, "Wrong password");
            return Payload(new JObject
            {
                ["transactionKey"] = Issue("login", null, account).Key,
                ["multiprofile"] = new JArray(account["profiles"].Cast<JObject>().Select(ProfileView))
            });
        }

        static JObject ProfileView(JObject p) =>
            Pick(p, "id", "first_name", "last_name", "role", "role_id", "status", "hw_type", "notification", "balance", "disabled", "nameGuest");

        Reply ProfileSelection(Request r)
        {
            if (!grants.TryGetValue(r["transactionKey"] ?? r.Key, out Grant login) || login.Kind != "login")
                throw new ApiError(401, "Not find user");
            JObject profile = login.Account["profiles"].Cast<JObject>().FirstOrDefault(p => (int)p["id"] == r.Int("id", -1))
                ?? throw new ApiError(401, "Not find user");
            Grant grant = SignIn("new", profile);
            return Payload(new JObject { ["results"] = ProfileView(profile), ["token"] = grant.Key, ["refresh_token"] = grant.Refresh });
        }

        Reply Resume(Request r)
        {
            if (string.IsNullOrEmpty(r["refresh_token"]))
                throw new ApiError(401, "refresh_token is required");
            Grant old = grants.Values.FirstOrDefault(x => x.Refresh == r["refresh_token"] && x.Replaced == null)
                ?? throw new ApiError(401, "Token recovery is not subject to");
            old.Replaced = "refreshed";
            Grant grant = Issue("new", old.User, null);
            grant.Refresh = old.Refresh;
            return Payload(new JObject { ["token"] = grant.Key, ["transactionKey"] = grant.Key });
        }

        string Message(JObject user) => (string)data["messages"]?[(string)user["group"] ?? ""] ?? "";

        JObject BundleLink(Request r, string name) =>
            new JObject { ["url"] = $"http://{r.Host}/bundles/{name}", ["version"] = data["bundles"][name]["version"] };

        // ----- sequences -----

        List<string[]> Topics() => data["topics"].Cast<JProperty>().Select(t => ((string)t.Value).Split(' ')).ToList();

        int TopicIndex(string code) => data["topics"].Cast<JProperty>().Select(t => t.Name).ToList().IndexOf(code);

        /// <summary>Terms of the width whose running sum (from start) stays within 0..10^digits-1. Each term is made rod
        /// by rod from the moves ("digit+k", "digit-k") of the topics up to topicIndex, with sign 0 of the other sign when
        /// none fits. sign: +1 only adding, -1 only subtracting after a large first term, 0 both; the sum of one-way (flash)
        /// terms may outgrow the width, and they leave room for the terms still to come where they can. A sequence that
        /// runs out of moves is made anew, up to tries times; the last one ends early.</summary>
        List<int> MakeSequence(int topicIndex, int digits, int count, int sign, int start, int tries = 50)
        {
            var moves = new HashSet<string>(Topics().Take(topicIndex + 1).SelectMany(t => t));
            int max = (int)Math.Pow(10, digits) - 1, sum = start;
            int top = sign == 0 ? max : max * count; // a flash sum may outgrow the width, its terms may not
            var terms = new List<int>();
            for (int i = 0; i < Math.Min(count, 500); i++)
            {
                bool first = i == 0 && sum == 0;
                if (first && sign < 0 && count > 1)
                {
                    // Minus starts with a number large enough for the subtractions to come.
                    sum = random.Next((count - 1) * max / 2 + 1, (count - 1) * max + 1);
                    terms.Add(sum);
                    continue;
                }
                int s = first ? 1 : sign != 0 ? sign : random.Next(2) == 0 ? 1 : -1;
                int limit = sign == 0 || first ? max : Math.Min(max, Math.Max(1, (s > 0 ? top - sum : sum) / (count - i)));
                int? term = Term(sum, digits, s, top, moves, limit) ?? (sign == 0 ? Term(sum, digits, -s, top, moves, limit) : null);
                if (term == null)
                    return tries > 1 ? MakeSequence(topicIndex, digits, count, sign, start, tries - 1) : terms;
                terms.Add(term.Value);
                sum += term.Value;
            }
            return terms;
        }

        int? Term(int sum, int digits, int sign, int max, HashSet<string> moves, int limit)
        {
            char op = sign > 0 ? '+' : '-';
            for (int attempt = 0; attempt < 50; attempt++)
            {
                int term = 0;
                for (int rod = 0, power = 1; rod < digits; rod++, power *= 10)
                {
                    int d = sum / power % 10;
                    int[] ks = Enumerable.Range(1, 9).Where(k => moves.Contains($"{d}{op}{k}")).ToArray();
                    if (ks.Length > 0 && random.Next(3) > 0)
                        term += ks[random.Next(ks.Length)] * power;
                }
                if (term != 0 && (term <= limit || attempt >= 25) && sum + sign * term >= 0 && sum + sign * term <= max)
                    return sign * term;
            }
            return null;
        }

        /// <summary>Old topic id (0 = S2 ... 24 = FB9, the order of AccessStatus.GetOldTopic) of the highest
        /// flag in {"data":[0,1,...]}, as an index into data.json's "topics" (whose first is S1). The flags of
        /// Plus and Minus (type 1, 2) start at F9 (12), as in SorobanUtility.GetMaxTopic.</summary>
        int OldTopicIndex(string topicJson, string type)
        {
            int[] flags = JObject.Parse(topicJson)["data"].ToObject<int[]>();
            return Math.Min(Array.FindLastIndex(flags, f => f != 0) + 1 + (type == "1" || type == "2" ? 12 : 0), data["topics"].Count() - 1);
        }

        Reply OldSequence(Request r)
        {
            int type = r.Int("type", 0); // the game's GameType: 1 Plus, 2 Minus, others both
            int sign = r.Path == "api/getFlashSeq" ? (type == 2 ? -1 : 1) : 0;
            List<int> terms = MakeSequence(OldTopicIndex(r["topic"] ?? "{\"data\":[]}", r["type"]), Math.Max(1, r.Int("digits", 1)), r.Int("count", 5), sign, 0);
            return Json(new JObject
            {
                ["sequence"] = new JArray(terms.Select(t => t.ToString())),
                ["start_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
            });
        }

        /// <summary>factors: multipliers, or flags over the game's MULTIPLY_TOPICS {2,3,4,5,6,7,8,9,11,12}.</summary>
        Reply OldMultSequence(Request r)
        {
            int[] factors = JObject.Parse(r["factors"] ?? "{\"data\":[]}")["data"].ToObject<int[]>();
            int[] topics = { 2, 3, 4, 5, 6, 7, 8, 9, 11, 12 };
            int[] choice = factors.All(f => f == 0 || f == 1)
                ? factors.Select((f, i) => f == 1 && i < topics.Length ? topics[i] : 0).Where(f => f > 0).ToArray()
                : factors.Where(f => f > 1).ToArray();
            if (choice.Length == 0)
                choice = topics;
            return Json(new JObject { ["abacus"] = Number(Math.Max(1, r.Int("digits", 1))), ["factor"] = choice[random.Next(choice.Length)] });
        }

        int Number(int digits) => random.Next((int)Math.Pow(10, digits - 1), (int)Math.Pow(10, digits));

        Reply HomeworkSequence(Request r)
        {
            NewUser(r);
            string type = (r["game_type"] ?? "Ded").ToLowerInvariant(), topic = r["game_topic"] ?? "";
            int width = Math.Max(1, r.Int("width", 1));
            if (type == "mult")
            {
                int[] multipliers = JArray.Parse(r["allowed_multipliers"] ?? $"[{topic.Substring(1)}]").ToObject<int[]>();
                return Payload(new JObject { ["results"] = $"{Number(width)}x{multipliers[random.Next(multipliers.Length)]}" });
            }
            int index = TopicIndex(topic);
            if (index < 0)
                throw new InvalidDataException("Unknown topic " + topic);
            int time = r.Int("start_time", 0) > 0 ? r.Int("start_time", 0) : 1000;
            List<int> terms = MakeSequence(index, width, r.Int("actions", 5), type == "flash" ? 1 : type == "flashminus" ? -1 : 0, r.Int("start_number", 0));
            return Payload(new JObject
            {
                ["results"] = new JObject
                {
                    ["operations"] = new JArray(terms.Select(t => new JObject { ["operation"] = (t >= 0 ? "+" : "") + t, ["time"] = time })),
                    ["topic"] = topic
                }
            });
        }

        // ----- results and statistics -----

        /// <summary>api/writeStat, api/writeMultStat, api/writeAutoHWStat: kept, and the homework they belong to
        /// moves on (manual: right results counted against game_count by task_id; auto: the timer remainder, and a
        /// cycle done at end_point 1). A right answer opens the next piece of the current card.</summary>
        Reply WriteResult(Request r)
        {
            JObject user = OldUser(r);
            var fields = new JObject(r.Form.Where(f => f.Key != "token").Select(f => new JProperty(f.Key, f.Value)));
            state.results.Add(new JObject { ["endpoint"] = r.Path, ["user"] = user["id"], ["time"] = Now(), ["fields"] = fields });
            JObject manual = (user["manual_homework"] as JObject)?.Properties().Select(p => (JObject)p.Value).FirstOrDefault(h => (string)h["id"] == r["task_id"]);
            if (manual != null)
            {
                JObject p = ManualProgress(manual);
                p["results"] = (int)p["results"] + (r["result"] == "0" ? 0 : 1); // writeMultStat comes for right ones only
                p["done"] = (int)p["results"] >= (int)manual["game_count"];
            }
            if (r.Path == "api/writeAutoHWStat" && user["auto_homework"] is JObject auto)
            {
                JObject p = AutoProgress(user);
                p["time_remainder"] = r.Int("brief_timer", (int)p["time_remainder"]);
                if (r["end_point"] == "1")
                {
                    p["cycles_done"] = (int)p["cycles_done"] + 1;
                    p["time_remainder"] = auto["game_duration"];
                }
            }
            if (r["result"] == "1" || r.Path == "api/writeMultStat")
                OpenPiece(user);
            return Json(new JObject { ["status"] = true });
        }

        /// <summary>{"headers":[8],"data":[[8],...]}: one row per result of the week, in the columns UIStatPanel
        /// reads: type, date (ms), theme, speed, digits, count, result, calculate (Multiply: type, date, digits,
        /// factor, time, count, result, calculate).</summary>
        Reply OldStatistics(Request r)
        {
            JObject user = OldUser(r);
            bool mult = r.Path == "api/getMultStat";
            long since = Now() - 7L * 24 * 3600 * 1000;
            var rows = new JArray();
            foreach (JObject x in state.results.Where(x => (int)x["user"] == (int)user["id"] && (long)x["time"] >= since))
            {
                var f = (JObject)x["fields"];
                string time = x["time"].ToString();
                if (mult && (string)x["endpoint"] == "api/writeMultStat")
                    rows.Add(new JArray("4", time, (string)f["digits"], "M" + f["factor"], Number((string)f["time"]).ToString("0.00", CultureInfo.InvariantCulture), "1", "1", "2"));
                else if (!mult && (string)x["endpoint"] == "api/writeStat" && (string)f["type"] == r["type"])
                    rows.Add(new JArray((string)f["type"], time, data["topics"].Cast<JProperty>().ElementAt(OldTopicIndex((string)f["theme"], (string)f["type"])).Name,
                        Number((string)f["speed"]).ToString("0.00", CultureInfo.InvariantCulture), (string)f["digits"], "1", (string)f["result"], (string)f["calculate"]));
            }
            var headers = mult ? new JArray("type", "date", "digits", "factor", "time", "count", "result", "calculate")
                : new JArray("type", "date", "theme", "speed", "digits", "count", "result", "calculate");
            return Json(new JObject { ["headers"] = headers, ["data"] = rows });
        }

        /// <summary>panel/homework/commit-seq: kept; a homework commit (task_type 1) counts for that homework;
        /// a success opens the next piece of the current card.</summary>
        Reply Commit(Request r)
        {
            JObject user = NewUser(r);
            var fields = new JObject(r.Form.Select(f => new JProperty(f.Key, f.Value)));
            state.commits.Add(new JObject { ["user"] = user["id"], ["time"] = Now(), ["fields"] = fields });
            if (r["task_type"] == "1")
            {
                JObject p = HomeworkProgress(r["id"]);
                p["commits"] = (int)p["commits"] + 1;
                p["correct"] = (int)p["correct"] + (r["success"] == "true" ? 1 : 0);
            }
            if (r["success"] == "true")
                OpenPiece(user);
            return Payload(new JObject { ["results"] = "ok" });
        }

        JArray SimulatorStatistics(JObject user)
        {
            var list = new JArray();
            foreach (JObject c in state.commits.Where(c => (int)c["user"] == (int)user["id"] && (string)c["fields"]["task_type"] == "2"))
            {
                var f = (JObject)c["fields"];
                bool success = (string)f["success"] == "true";
                // "operations" [{"operation":"0+3","time":1500.0}] become "+3;1500"; Mult sends "operation" "\"3 x 5\"".
                string[] seq = f["operations"] != null
                    ? JArray.Parse((string)f["operations"]).Select(o => ((string)o["operation"]).Substring(((string)o["operation"]).LastIndexOfAny(new[] { '+', '-' })) + ";" + (int)(double)o["time"]).ToArray()
                    : new[] { (string)JToken.Parse((string)f["operation"]) };
                list.Add(new JObject
                {
                    ["date"] = DateTimeOffset.FromUnixTimeMilliseconds((long)c["time"]).LocalDateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["game_type"] = f["game_type"], ["game_topic"] = f["topic"], ["width"] = int.TryParse((string)f["width"], out int w) ? w : 1,
                    ["inline"] = (string)f["inline"] == "true", ["eabacus"] = (string)f["eabacus"] == "true",
                    ["symmetric"] = (string)f["symmetric"] == "true", ["rounding"] = (string)f["rounding"] == "true",
                    ["base"] = int.TryParse((string)f["base"], out int b) ? b : 0, ["result"] = success,
                    ["time"] = seq.Sum(s => s.Contains(';') ? int.Parse(s.Split(';')[1]) : 0) / 1000, ["seq"] = new JArray(seq),
                    ["isSimulator"] = true, ["correctAnswers"] = success ? 1 : 0, ["incorrectAnswers"] = success ? 0 : 1
                });
            }
            return list;
        }

        JArray HomeworkStatistics(JObject user)
        {
            var list = new JArray();
            foreach (JObject done in state.homework_results.Where(x => (int)x["user"] == (int)user["id"]))
            {
                JObject hw = Homework(user).First(h => (string)h["id"] == (string)done["homework_id"]);
                foreach (JObject result in done["results"])
                {
                    JObject stat = Pick(hw, "game_type", "game_topic", "width", "inline", "eabacus", "symmetric", "rounding", "base");
                    stat["date"] = DateTimeOffset.FromUnixTimeMilliseconds((long)done["time"]).LocalDateTime.ToString("yyyy-MM-ddTHH:mm:ss");
                    stat["result"] = result["result"];
                    stat["time"] = result["time"];
                    stat["seq"] = result["seq"];
                    stat["isSimulator"] = false;
                    stat["correctAnswers"] = (bool)result["result"] ? 1 : 0;
                    stat["incorrectAnswers"] = (bool)result["result"] ? 0 : 1;
                    list.Add(stat);
                }
            }
            return list;
        }

        // ----- homework -----

        JObject HomeworkProgress(string id) =>
            Progress("homework " + id, () => new JObject { ["commits"] = 0, ["correct"] = 0, ["done"] = false });

        JObject ManualProgress(JObject hw) =>
            Progress("manual homework " + hw["id"], () => new JObject { ["results"] = 0, ["done"] = false });

        JObject AutoProgress(JObject user) => Progress("auto homework " + user["id"], () => new JObject
        {
            ["cycles_done"] = int.Parse(((string)user["auto_homework"]["cycles_done"]).Split('/')[0]),
            ["time_remainder"] = user["auto_homework"]["time_remainder"]
        });

        /// <summary>The pupil's homework not yet done, by order (an empty list once all is done).</summary>
        Reply HomeworkList(JObject user) => Payload(new JObject
        {
            ["results"] = new JArray(Homework(user).Where(h => !(bool)HomeworkProgress((string)h["id"])["done"]).OrderBy(h => (int)h["order"]))
        });

        Reply HomeworkDone(Request r)
        {
            JObject user = NewUser(r);
            JObject hw = Homework(user).FirstOrDefault(h => (string)h["id"] == r["homework_id"] && !(bool)HomeworkProgress((string)h["id"])["done"])
                ?? throw new InvalidDataException("No open homework " + r["homework_id"]);
            HomeworkProgress((string)hw["id"])["done"] = true;
            state.homework_results.Add(new JObject { ["user"] = user["id"], ["homework_id"] = hw["id"], ["time"] = Now(), ["results"] = JArray.Parse(r["results"]) });
            return Payload(new JObject { ["results"] = new JObject { ["homework_id"] = hw["id"] } });
        }

        Reply CycleInfo(JObject user)
        {
            var days = Homework(user).GroupBy(h => (string)h["date"]).ToList();
            return Payload(new JObject
            {
                ["days_performed"] = days.Count(d => d.Any(h => (int)HomeworkProgress((string)h["id"])["commits"] > 0 || (bool)HomeworkProgress((string)h["id"])["done"])),
                ["days_done"] = days.Count(d => d.All(h => (bool)HomeworkProgress((string)h["id"])["done"])),
                ["days_all"] = days.Count
            });
        }

        /// <summary>api/loadHW (game_type) or api/loadMultHW: the pupil's manual homework of that game, "{}"
        /// when there is none or it is done.</summary>
        Reply ManualHomework(Request r)
        {
            JObject user = OldUser(r);
            var hw = user["manual_homework"]?[r.Path == "api/loadMultHW" ? "4" : r["game_type"] ?? ""] as JObject;
            if (hw == null || (bool)ManualProgress(hw)["done"])
                return Json("{}");
            var reply = (JObject)hw.DeepClone();
            reply["date"] = Day(DateTime.Today);
            return Json(reply);
        }

        Reply AutoHomeworkMap(JObject user)
        {
            if (!(user["auto_homework"] is JObject auto))
                return Json(new JObject { ["response"] = "no_settings", ["cycles_done"] = "0/0", ["error"] = "" });
            JObject p = AutoProgress(user);
            return Json(new JObject
            {
                ["map"] = auto["map"], ["time_remainder"] = p["time_remainder"], ["game_duration"] = auto["game_duration"],
                ["cycles_done"] = $"{p["cycles_done"]}/{((string)auto["cycles_done"]).Split('/')[1]}", ["blocked"] = auto["blocked"]
            });
        }

        /// <summary>The brief brief_index of the set set_id, its card expanded; "{}" for an unknown one.</summary>
        Reply AutoHomeworkSet(Request r)
        {
            JObject user = OldUser(r);
            var briefs = user["auto_homework"]?["sets"]?[r["set_id"] ?? ""] as JArray;
            int index = r.Int("brief_index", 0);
            if (briefs == null || index < 0 || index >= briefs.Count)
                return Json("{}");
            var brief = (JObject)briefs[index].DeepClone();
            if (brief["card"] != null)
                brief["card"] = CardView(user, (string)brief["card"]);
            return Json(brief);
        }

        // ----- olympiad -----

        Reply SaveOlympiad(JObject user, int level, string correct, string playTime, Reply reply)
        {
            int answers = int.Parse(correct);
            state.olympiad.RemoveAll(x => (int?)x["user"] == (int)user["id"] && (int)x["level_id"] == level && (string)x["date"] == Day(DateTime.Today));
            state.olympiad.Add(new JObject
            {
                ["level_id"] = level, ["user"] = user["id"], ["name"] = Name(user), ["answer_correct"] = answers,
                ["answer_avg_time"] = Math.Round(Number(playTime) / Math.Max(1, answers), 2), ["date"] = Day(DateTime.Today)
            });
            return reply;
        }

        /// <summary>Today's rows of the level, best first, and yesterday's leader; current_user marks the asker.</summary>
        JObject Ladder(JObject user, int level)
        {
            IEnumerable<JObject> Rows(DateTime day) => state.olympiad.Where(x => (int)x["level_id"] == level && (string)x["date"] == Day(day))
                .OrderByDescending(x => (int)x["answer_correct"]).ThenBy(x => (double)x["answer_avg_time"]);
            JObject Row(JObject x, int position) => new JObject
            {
                ["position"] = position,
                ["user"] = new JObject { ["current_user"] = (int?)x["user"] == (int)user["id"], ["name"] = x["name"] },
                ["level_id"] = level.ToString(), ["answer_correct"] = x["answer_correct"].ToString(),
                ["answer_avg_time"] = ((double)x["answer_avg_time"]).ToString("0.00", CultureInfo.InvariantCulture)
            };
            JObject leader = Rows(DateTime.Today.AddDays(-1)).FirstOrDefault();
            return new JObject
            {
                ["students"] = new JArray(Rows(DateTime.Today).Select((x, i) => Row(x, i + 1))),
                ["leader_last_day"] = leader == null ? null : Row(leader, 1)
            };
        }

        // ----- cards -----

        /// <summary>The pupil's cards: card id → opened puzzle pieces (3×2, 1 = open).</summary>
        JObject Puzzles(JObject user) => Progress("cards " + user["id"], () => (JObject)user["cards"]?.DeepClone() ?? new JObject());

        void OpenPiece(JObject user)
        {
            var pieces = Puzzles(user)[(string)user["current_card"] ?? ""] as JArray;
            JToken closed = pieces?.FirstOrDefault(p => (int)p == 0);
            if (closed != null)
                closed.Replace(1);
        }

        /// <summary>A card as CardResponse reads it (old API field names, and Id for the new API's property).</summary>
        JObject CardView(JObject user, string id)
        {
            JObject card = Cards().FirstOrDefault(c => (string)c["id"] == id) ?? throw new InvalidDataException("No card " + id);
            JToken pieces = Puzzles(user)[id];
            return new JObject
            {
                ["_id"] = id, ["Id"] = id, ["name"] = card["name"], ["icons"] = $"/cards/{id}.png", ["puzzles"] = pieces ?? new JArray(0, 0, 0, 0, 0, 0),
                ["ARCode"] = card["ARCode"], ["Issued"] = pieces != null, ["issued_teacher"] = card["issued_teacher"],
                ["Bundle"] = $"/bundles/card-{id}", ["version"] = card["version"]
            };
        }
    }
}
