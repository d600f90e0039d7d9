// Stand-in of the game's server: one HTTP server on 127.0.0.1 for both the old API ("api/...": form POSTs
// answered with plain JSON, card GETs) and the new API ("panel/...", "unity/...": replies {"payload":{...}}),
// errors as HTTP 4xx {"error":"...","id_error":"..."}. Users, homework, cards and the rest come from
// data.json beside it (SOROBAN_SERVER_DATA overrides the path); what the game posts is kept in memory and
// shown by GET /_state. Start: dotnet run --project stubs/Server [port] (or SOROBAN_SERVER_PORT; default 5080).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SorobanServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0])
                : int.TryParse(Environment.GetEnvironmentVariable("SOROBAN_SERVER_PORT"), out int p) ? p : 5080;
            string data = Environment.GetEnvironmentVariable("SOROBAN_SERVER_DATA");
            StandInServer server = StandInServer.Start(port, string.IsNullOrEmpty(data) ? null : data, Console.WriteLine);
            Console.WriteLine("listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>An error reply: HTTP status and the "error" text the game reads.</summary>
    public class ApiError : Exception
    {
        public readonly int Status;
        public ApiError(int status, string error) : base(error) { Status = status; }
    }

    /// <summary>What the server keeps of the game's posts; GET /_state returns it as JSON.</summary>
    public class State
    {
        public List<JObject> results = new List<JObject>();          // old API: writeStat, writeMultStat, writeAutoHWStat
        public List<JObject> commits = new List<JObject>();          // new API: panel/homework/commit-seq
        public List<JObject> homework_results = new List<JObject>(); // new API: POST panel/homework/student
        public List<JObject> errors = new List<JObject>();           // panel/error/save (logs the game uploads)
        public List<JObject> server_errors = new List<JObject>();    // replies this server gave with an id_error
        public List<JObject> olympiad = new List<JObject>();         // ladder rows (data rows and posted ones)
        public Dictionary<string, JObject> progress = new Dictionary<string, JObject>(); // homework, auto homework, cards
    }

    public partial class StandInServer : IDisposable
    {
        class Request
        {
            public string Method, Path, Host, Key;
            public readonly Dictionary<string, string> Form = new Dictionary<string, string>();

            public Request(HttpListenerRequest r)
            {
                Method = r.HttpMethod;
                string raw = r.RawUrl ?? "/";
                int q = raw.IndexOf('?');
                // "//panel/olympiad/stat" (a base URL ending in '/' plus "/panel/...") is served as "panel/olympiad/stat".
                Path = Regex.Replace(WebUtility.UrlDecode(q < 0 ? raw : raw.Substring(0, q)), "/+", "/").Trim('/');
                Host = r.Headers["Host"] ?? r.Url.Authority;
                string auth = r.Headers["authorization"] ?? "";
                Key = auth.StartsWith("Basic ") ? auth.Substring(6).Trim() : "";
                if (q >= 0) Parse(raw.Substring(q + 1));
                using (var body = new StreamReader(r.InputStream, Encoding.UTF8)) Parse(body.ReadToEnd());
            }

            void Parse(string text)
            {
                foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    Form[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }

            public string this[string name] => Form.TryGetValue(name, out string v) ? v : null;
            public int Int(string name, int fallback) => int.TryParse(this[name], out int v) ? v : fallback;
        }

        class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            public byte[] Body;
        }

        /// <summary>A key or token this server issued. Kind: "login" (new API transactionKey of a sign-in),
        /// "login-old" (an old API user's token of the data file, given by api/authorization), "old" (old API
        /// session token from api/profile-select), "new" (new API token). Replaced: null while current, "changed" after a
        /// newer sign-in of the same user, "refreshed" after panel/auth/resume.</summary>
        class Grant
        {
            public string Key, Kind, Refresh, Replaced;
            public JObject User, Account;
            public DateTime Issued = DateTime.Now;
        }

        HttpListener listener;
        JObject data;
        readonly State state = new State();
        readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        readonly object gate = new object();
        readonly Random random = new Random();
        Action<string> log;
        int errorCount;

        public string Url { get; private set; }
        public int Port { get; private set; }

        /// <summary>Starts serving on 127.0.0.1:port (port 0: a free one) with the data file at dataPath
        /// (null: data.json beside the program). log, if given, gets one line per request.</summary>
        public static StandInServer Start(int port, string dataPath = null, Action<string> log = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new StandInServer { Port = port, Url = $"http://127.0.0.1:{port}/", log = log };
            server.Load(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            server.listener = new HttpListener();
            server.listener.Prefixes.Add(server.Url);
            server.listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            if (listener != null && listener.IsListening)
                listener.Close();
        }

        public void Dispose() => Stop();

        void Load(string path)
        {
            data = JObject.Parse(File.ReadAllText(path));
            // Homework dates and olympiad days are given relative to today ("day", "days_ago").
            foreach (JObject profile in Profiles())
            {
                foreach (JObject hw in Homework(profile))
                {
                    string date = DateTime.Today.AddDays((int?)hw["day"] ?? 0).ToString("yyyy-MM-ddT00:00:00");
                    hw.Remove("day");
                    hw["date"] = hw["created"] = hw["updated"] = date;
                    hw["user_id"] = profile["id"];
                }
            }
            foreach (JObject row in data["olympiad"] ?? new JArray())
            {
                var kept = (JObject)row.DeepClone();
                kept["date"] = Day(DateTime.Today.AddDays(-((int?)row["days_ago"] ?? 0)));
                kept.Remove("days_ago");
                state.olympiad.Add(kept);
            }
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) // the listener was stopped
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            var request = new Request(context.Request);
            Reply reply;
            lock (gate)
            {
                try
                {
                    reply = Route(request);
                }
                catch (ApiError e)
                {
                    reply = Error(e.Status, e.Message, "");
                }
                catch (Exception e) // a request this server cannot serve: the reply carries an id_error, kept in the state
                {
                    string id = "E" + ++errorCount;
                    state.server_errors.Add(new JObject { ["id_error"] = id, ["error"] = e.Message, ["path"] = request.Path, ["time"] = Now() });
                    reply = Error(400, e.Message, id);
                }
            }
            log?.Invoke($"{request.Method} /{request.Path} -> {reply.Status}");
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = reply.Body.Length;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }

        static Reply Error(int status, string error, string idError) =>
            new Reply { Status = status, Body = Utf8(new JObject { ["error"] = error, ["id_error"] = idError }.ToString(Formatting.None)) };

        static Reply Json(object value) =>
            new Reply { Body = Utf8(value as string ?? JsonConvert.SerializeObject(value)) };

        static Reply Payload(JObject payload) => Json(new JObject { ["payload"] = payload });

        static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        static string Day(DateTime time) => time.ToString("yyyy-MM-dd");

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        static JObject Pick(JObject from, params string[] names) =>
            new JObject(names.Where(n => from[n] != null).Select(n => new JProperty(n, from[n])));

        // ----- data -----

        IEnumerable<JObject> Accounts(string api) => (data[api] ?? new JArray()).Cast<JObject>();

        IEnumerable<JObject> Profiles() => Accounts("new_accounts").SelectMany(a => a["profiles"]).Cast<JObject>();

        static IEnumerable<JObject> Homework(JObject profile) => (profile["homework"] ?? new JArray()).Cast<JObject>();

        IEnumerable<JObject> Cards() => data["cards"].Cast<JObject>();

        JObject Progress(string key, Func<JObject> start)
        {
            if (!state.progress.TryGetValue(key, out JObject p))
                state.progress[key] = p = start();
            return p;
        }

        static string Name(JObject user) => (string)user["name"] ?? $"{user["first_name"]} {user["last_name"]}";

        bool OlderThanLowest(string version) =>
            Version.TryParse(version, out Version v) && Version.TryParse((string)data["lowest_app_version"], out Version low) && v < low;

        // ----- keys and tokens -----

        Grant Issue(string kind, JObject user, JObject account)
        {
            var grant = new Grant { Key = kind + "-" + Guid.NewGuid().ToString("N"), Kind = kind, User = user, Account = account };
            grants[grant.Key] = grant;
            return grant;
        }

        /// <summary>A new sign-in of the user: the tokens it held before answer "Token has been changed".</summary>
        Grant SignIn(string kind, JObject user)
        {
            foreach (Grant g in grants.Values.Where(g => g.User == user && g.Kind == kind && g.Replaced == null))
                g.Replaced = "changed";
            Grant grant = Issue(kind, user, null);
            if (kind == "new")
                grant.Refresh = "refresh-" + Guid.NewGuid().ToString("N");
            return grant;
        }

        /// <summary>Old API: the user of the form's "token" (an old API session token, or a new API token, as
        /// the game sends to api/saveOlympiadInfo on either API).</summary>
        JObject OldUser(Request r)
        {
            if (r["token"] == null || !grants.TryGetValue(r["token"], out Grant g) || (g.Kind != "old" && g.Kind != "new"))
                throw new ApiError(401, "Not find user");
            if (g.Replaced == "changed")
                throw new ApiError(401, "Token has been changed");
            return g.User;
        }

        /// <summary>New API: the user of the "authorization: Basic &lt;token&gt;" header.</summary>
        JObject NewUser(Request r)
        {
            if (!grants.TryGetValue(r.Key, out Grant g) || g.Kind != "new")
                throw new ApiError(401, "Not find user");
            if (g.Replaced == "changed")
                throw new ApiError(401, "Token has been changed");
            if (g.Replaced == "refreshed" || (DateTime.Now - g.Issued).TotalSeconds > (double)data["token_lifetime_seconds"])
                throw new ApiError(401, "Token is outdated");
            return g.User;
        }

        // ----- served files -----

        /// <summary>A bundle in the engine stand-in's format (stubs/Unity/Media/AssetBundle.cs): the asset list
        /// of data.json's "bundles", or for "card-&lt;id&gt;" one GameObject named after the card.</summary>
        Reply Bundle(string name)
        {
            JToken assets = data["bundles"][name]?["assets"];
            JObject card = Cards().FirstOrDefault(c => "card-" + c["id"] == name);
            if (assets == null && card != null)
                assets = new JArray(new JObject { ["name"] = card["name"], ["type"] = "GameObject" });
            if (assets == null)
                throw new ApiError(404, "No bundle " + name);
            return new Reply { ContentType = "application/octet-stream", Body = Utf8(new JObject { ["assets"] = assets }.ToString(Formatting.None)) };
        }

        /// <summary>A white RGB PNG, the placeholder for every card picture.</summary>
        static byte[] BlankPng(int width, int height)
        {
            int row = width * 3 + 1;
            var pixels = new byte[row * height];
            for (int y = 0; y < height; y++)
                Array.Fill(pixels, (byte)255, y * row + 1, width * 3); // filter byte 0, then white pixels
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                z.Write(pixels, 0, pixels.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] body)
        {
            byte[] typed = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            png.Write(BigEndian(body.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            png.Write(BigEndian((int)Crc32(typed)), 0, 4);
        }

        static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    }
}
