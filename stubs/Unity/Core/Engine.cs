// Stand-in for the Unity engine: the host side of the player loop. The start registers scene
// builders and runs frames here; tests step the loop without sleeping.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    // Implemented by UI components so the console can show, click and type into them.
    public interface IConsoleControl
    {
        string Describe();
        bool OnConsoleClick();
        bool OnConsoleType(string text);
    }

    public static class Engine
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<string> SceneNames = new List<string>();

        // Real-time loop state (Run): a `wait` holds the next command until this moment.
        private static bool interactive;
        private static double holdCommandsUntil;
        private static Stopwatch clock;

        public static void RegisterScene(string name, Action build)
        {
            if (!SceneNames.Contains(name))
                SceneNames.Add(name);
            builders[name] = build;
        }

        internal static Action BuilderOf(string name)
        {
            return builders[name];
        }

        // Per-frame hook for subsystems (DOTween, audio timers); gets the frame's unscaled delta time.
        public static event Action<float> Frame
        {
            add { PlayerLoop.AddFrameHandler(value); }
            remove { PlayerLoop.RemoveFrameHandler(value); }
        }

        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        public static bool RunUntil(Func<bool> cond, float maxSeconds = 30f, float dt = 0.02f)
        {
            // The limit is real time: HTTP replies arrive in real time while game time runs ahead.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                if (cond())
                    return true;
                if (clock.Elapsed.TotalSeconds >= maxSeconds)
                    return false;
                PlayerLoop.Step(dt);
                Thread.Sleep(1);
            }
        }

        public static void RunFor(float seconds, float dt = 0.02f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - dt * 0.001f)
            {
                PlayerLoop.Step(dt);
                Thread.Sleep(1);
            }
        }

        // Runs one console command; returns what was printed meanwhile (it goes to stdout too).
        public static string Execute(string commandLine)
        {
            TextWriter original = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(new TeeWriter(original, captured)));
            try
            {
                EngineConsole.Run(commandLine);
            }
            finally
            {
                Console.SetOut(original);
            }
            return captured.ToString();
        }

        // `wait` in the interactive loop: frames go on in real time, the next command waits.
        internal static bool HoldCommands(float seconds)
        {
            if (!interactive)
                return false;
            holdCommandsUntil = clock.Elapsed.TotalSeconds + seconds;
            return true;
        }

        // Real-time frames (~30 per second); commands are read from input on a background thread and
        // run on this thread, one after each frame. Ends on quit, or when input ended and its commands ran.
        public static void Run(TextReader input)
        {
            ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
            ManualResetEventSlim inputEnded = new ManualResetEventSlim(false);
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    commands.Enqueue(line);
                inputEnded.Set();
            });
            reader.IsBackground = true;
            reader.Start();

            const double frameTime = 1.0 / 30.0;
            interactive = true;
            clock = Stopwatch.StartNew();
            holdCommandsUntil = 0;
            double last = -frameTime;
            try
            {
                while (!QuitRequested)
                {
                    double now = clock.Elapsed.TotalSeconds;
                    PlayerLoop.Step((float)Math.Min(Math.Max(now - last, 0.001), 1.0 / 3.0));
                    last = now;
                    if (QuitRequested)
                        break;
                    if (clock.Elapsed.TotalSeconds >= holdCommandsUntil)
                    {
                        string line;
                        if (commands.TryDequeue(out line))
                            EngineConsole.Run(line);
                        else if (inputEnded.IsSet && commands.IsEmpty)
                            break;
                    }
                    double sleep = frameTime - (clock.Elapsed.TotalSeconds - now);
                    if (sleep > 0)
                        Thread.Sleep(TimeSpan.FromSeconds(sleep));
                }
                PlayerLoop.SendQuitMessages();
            }
            finally
            {
                interactive = false;
            }
        }

        // Destroys every object (DontDestroyOnLoad ones too), sets time to 0 and reloads PlayerPrefs
        // from the current data path. Registered scene builders stay.
        public static void Reset()
        {
            PlayerLoop.Reset();
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.quitRequested = false;
            PlayerPrefs.Reload();
        }

        private sealed class TeeWriter : TextWriter
        {
            private readonly TextWriter first;
            private readonly TextWriter second;

            internal TeeWriter(TextWriter first, TextWriter second)
            {
                this.first = first;
                this.second = second;
            }

            public override Encoding Encoding
            {
                get { return first.Encoding; }
            }

            public override void Write(char value)
            {
                first.Write(value);
                second.Write(value);
            }

            public override void Write(string value)
            {
                first.Write(value);
                second.Write(value);
            }

            public override void WriteLine(string value)
            {
                first.WriteLine(value);
                second.WriteLine(value);
            }

            public override void Flush()
            {
                first.Flush();
            }
        }
    }
}
