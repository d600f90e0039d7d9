using System;
using System.Collections.Generic;
using System.IO;
using SorobanServer;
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
    }
}
