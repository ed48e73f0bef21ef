// Stand-in for the Unity engine (Time, Debug, Application, Input, PlayerPrefs, Screen, LayerMask):
// plain values that Engine and the host set; not Unity's source.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>Real time, as in Unity: download time-outs are measured in it.</summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * timeScale;
            fixedDeltaTime = deltaTime;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = unscaledTime = deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public static class Debug
    {
        /// <summary>The stand-in runs the game as a development build.</summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        /// <summary>Logged as "Type: message", the string Unity hands to the log callbacks.</summary>
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
            Application.Report(text, stackTrace ?? string.Empty, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>The save folder; the host sets it.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-stand-in");

        /// <summary>Raised by Quit; the host ends the program on it.</summary>
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();

        internal static void ClearLogCallbacks()
        {
            logMessageReceivedThreaded = null;
            quitting = null;
        }

        internal static void Report(string condition, string stackTrace, LogType type) =>
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
    }

    public enum SystemLanguage
    {
        English = 10,
        Japanese = 22,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        public static Gyroscope gyro { get; } = new Gyroscope();

        /// <summary>The device's acceleration; the host sets it with the tilt.</summary>
        public static Vector3 acceleration { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static bool GetKeyUp(KeyCode key) => released.Contains(key);

        /// <summary>Host side: the key goes down for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            held.Add(key);
            pressed.Add(key);
        }

        /// <summary>Host side: the key comes up on the next frame.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            held.Remove(key);
            released.Add(key);
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            released.Clear();
        }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 userAcceleration { get; set; }
        public Vector3 rotationRateUnbiased { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 960;
        public static int height { get; set; } = 740;
        public static float dpi { get; set; } = 96f;

        /// <summary>The area free of notches; the host may set it, else the whole screen.</summary>
        public static Rect safeArea
        {
            get => safeAreaSet ?? new Rect(0, 0, width, height);
            set => safeAreaSet = value;
        }

        private static Rect? safeAreaSet;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        /// <summary>Host side: forget what is held in memory, as a new start of the program does.</summary>
        public static void Reload() => values = null;
    }

    /// <summary>The project's layers: Unity's built-in ones and the run game's Player and Stage.</summary>
    public struct LayerMask
    {
        private static readonly List<string> names = new List<string>
            { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Stage" };

        /// <summary>Unknown names give -1, as in Unity.</summary>
        public static int NameToLayer(string layerName) => names.IndexOf(layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (mask, i) => mask | (1 << i));
    }
}
