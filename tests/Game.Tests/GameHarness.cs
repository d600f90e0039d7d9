using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SorobanServer;
using TMPro;
using UnityEngine;
using Xunit;

// The game's engine stand-in is one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as Program does (the start's own scene builders, Scenes.Boot) against the server stand-in
    /// started in this process, with its data in a fresh temporary folder.
    /// </summary>
    public static class GameHarness
    {
        private static StandInServer server;

        public static StandInServer Server => server;

        /// <summary>The server's requests since the last fresh boot, as "POST /unity/getDedAsset -> 200".</summary>
        public static readonly List<string> Requests = new List<string>();

        /// <summary>SOROBAN_DATA of the running game.</summary>
        public static string DataPath { get; private set; }

        /// <summary>
        /// Starts the game: a fresh server and data folder, or with keepData a restart of the game on the same
        /// server and data (the same player's device). serverData: the server's data file (null: its data.json).
        /// </summary>
        public static void Boot(bool keepData = false, string serverData = null)
        {
            if (!keepData || server == null)
            {
                server?.Dispose();
                lock (Requests)
                    Requests.Clear();
                server = StandInServer.Start(0, serverData, line => { lock (Requests) Requests.Add(line); });
                if (DataPath != null)
                    Directory.Delete(DataPath, true);
                DataPath = Path.Combine(Path.GetTempPath(), "soroban-test-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(DataPath);
            }
            Environment.SetEnvironmentVariable("SOROBAN_DATA", DataPath);
            Engine.Reset();
            Scenes.Register();
            Scenes.Boot(server.Url);
        }

        /// <summary>Steps the game (game time, HTTP replies in real time) until the condition holds.</summary>
        public static bool Run(Func<bool> until, float seconds = 60f)
        {
            return Engine.RunUntil(until, seconds);
        }

        /// <summary>A console command (show, click, call, type, key, wait); returns what it printed.</summary>
        public static string Exec(string command)
        {
            return Engine.Execute(command);
        }

        /// <summary>Whether an active object has this name or hierarchy path ("UI/GreetingsPanel").</summary>
        public static bool Shown(string name)
        {
            return GameObject.Find(name) != null;
        }

        /// <summary>Whether the server was asked for the path ("unity/getDedAsset").</summary>
        public static bool Asked(string path)
        {
            lock (Requests)
                return Requests.Exists(r => r.Contains(" /" + path + " "));
        }

        /// <summary>How many times the server was asked for the path.</summary>
        public static int Count(string path) { lock (Requests) return Requests.Count(r => r.Contains(" /" + path + " ")); }

        /// <summary>The text of the shown TMP text at this path, or null.</summary>
        public static string Text(string path) => GameObject.Find(path)?.GetComponent<TMP_Text>().text;

        /// <summary>What the server holds now (its /_state).</summary>
        public static JObject ServerState() { using (var c = new HttpClient()) return JObject.Parse(c.GetStringAsync(Server.Url + "_state").Result); }

        /// <summary>A changed copy of the server's data file, for Boot's serverData.</summary>
        public static string ServerData(Action<JObject> change)
        {
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            change(data);
            string path = Path.Combine(Path.GetTempPath(), "soroban-data-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, data.ToString());
            return path;
        }

        /// <summary>An HTTP source on a free port of this machine: request n (from 0) gets reply(n).</summary>
        public static HttpListener Serve(Func<int, string> reply)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            int n = 0;
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    try
                    {
                        HttpListenerContext c = http.GetContext();
                        c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply(n++)));
                        c.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            return http;
        }

        /// <summary>
        /// Boots (see Boot) and, after the loading as a player does, leaves the greeting for the user type panel
        /// (entering before the bundles are in reloads them and clears the saves).
        /// </summary>
        public static void Greet(bool keepData = false, string serverData = null)
        {
            Boot(keepData, serverData);
            Assert.True(Run(() => Shown("UI/GreetingsPanel") && Singleton<Session>.I.bundlesLoaded));
            Exec("click GreetingsButton");
        }

        /// <summary>Types the login and password into the authorization panel and enters.</summary>
        public static void Authorize(string login, string password)
        {
            Exec("type LoginInput " + login);
            Exec("type PasswordInput " + password);
            Exec("click AuthorizationEnterButton");
        }

        /// <summary>Whether the authorization panel lists profile rows (rows it clears leave the list at once).</summary>
        public static bool Rows() => GameObject.Find("UI/AuthorizationPanel/UserList").transform.childCount > 0;

        /// <summary>On the authorization panel: signs in and picks the profile row (its console name).</summary>
        public static void SignIn(string login, string password, string row = "UserToggle(Clone)")
        {
            Authorize(login, password);
            Assert.True(Run(Rows));
            Exec("click \"" + row + "\"");
            Assert.True(Run(() => Shown("UI/GameTypePanel") && Shown("GameSelection")));
        }

        /// <summary>Greets, then enters as a guest, or signs in (see SignIn); ends on the game selection.</summary>
        public static void Enter(string login = null, string password = null, string row = "UserToggle(Clone)", bool keepData = false, string serverData = null)
        {
            Greet(keepData, serverData);
            Exec(login == null ? "click GuestButton" : "click UserButton");
            if (login != null)
                SignIn(login, password, row);
            Assert.True(Run(() => Shown("UI/GameTypePanel") && Shown("GameSelection")));
        }
    }
}
