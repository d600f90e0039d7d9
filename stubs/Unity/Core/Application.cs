// Stand-in for the Unity engine: Application, Debug, Time, PlayerPrefs, Screen, SystemInfo,
// QualitySettings and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    // Unity's numbering: the game casts these values to and from its own enums.
    public enum SystemLanguage
    {
        Belarusian = 3,
        English = 10,
        Estonian = 11,
        Italian = 21,
        Polish = 27,
        Romanian = 29,
        Russian = 30,
        Ukrainian = 38,
        ChineseSimplified = 40,
        ChineseTraditional = 41
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static volatile bool quitRequested;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler == null)
                return;
            try
            {
                handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[Exception] in logMessageReceived: " + e);
            }
        }

        // SOROBAN_DATA, or ~/.local/share/soroban.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SOROBAN_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "soroban");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>
        /// A fixed string, where Unity returns the version set in the project's player settings.
        /// </summary>
        public static string version
        {
            get { return "1.0.0"; }
        }

        public static string productName
        {
            get { return "Soroban"; }
        }

        public static string identifier
        {
            get { return "com.soroban.game"; }
        }

        /// <summary>
        /// Reports OSXPlayer on macOS and LinuxPlayer on every other system, Windows included,
        /// whereas Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// Always English here, whereas Unity returns the language of the operating system.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only prints the URL, whereas Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        /// <summary>
        /// Only sets the flag that Engine.QuitRequested reads and the host loop checks after each
        /// frame, whereas Unity shuts the player down itself.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Debug
    {
        private static void Write(string prefix, object message, LogType type, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(prefix + text);
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message)
        {
            Write("", message, LogType.Log, "");
        }

        public static void LogWarning(object message)
        {
            Write("[Warning] ", message, LogType.Warning, "");
        }

        public static void LogError(object message)
        {
            Write("[Error] ", message, LogType.Error, Environment.StackTrace);
        }

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            Console.Out.WriteLine("[Exception] " + exception);
            Application.RaiseLog(condition, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class Time
    {
        private static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * scale;
            unscaledTime += dt;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }

    // Kept as JSON in <persistentDataPath>/PlayerPrefs.json, written on every change. The game stores strings
    // only (there is no SetInt or SetFloat), so GetInt and GetFloat give the default.
    public static class PlayerPrefs
    {
        private static readonly object sync = new object();
        private static Dictionary<string, string> store;
        private static string filePath;

        private static Dictionary<string, string> Data
        {
            get
            {
                if (store == null)
                    Reload();
                return store;
            }
        }

        internal static void Reload()
        {
            lock (sync)
            {
                filePath = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                store = null;
                if (File.Exists(filePath))
                {
                    try
                    {
                        store = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath));
                    }
                    catch (JsonException e)
                    {
                        Console.Out.WriteLine("[Warning] PlayerPrefs file unreadable, starting empty: " + e.Message);
                    }
                }
                if (store == null)
                    store = new Dictionary<string, string>();
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                if (store == null)
                    return;
                File.WriteAllText(filePath, JsonConvert.SerializeObject(store, Formatting.Indented));
            }
        }

        public static void SetString(string key, string value)
        {
            lock (sync)
            {
                Data[key] = value ?? "";
                Save();
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return defaultValue;
        }

        public static string GetString(string key)
        {
            lock (sync)
            {
                string v;
                return Data.TryGetValue(key, out v) ? v : "";
            }
        }

        public static bool HasKey(string key)
        {
            lock (sync)
                return Data.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                Data.Remove(key);
                Save();
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 whatever the window, whereas Unity reports the current screen or
        /// window size.
        /// </summary>
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity returns the device's hardware model, whereas here it is "PC" followed by the
        /// operating system description.
        /// </summary>
        public static string deviceModel
        {
            get { return "PC (" + RuntimeInformation.OSDescription + ")"; }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
