// Stands in for Unity's Time, Input, Screen, Debug, Application and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        public static float deltaTime { get; private set; }
        public static float time { get { return (float)timeD; } }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale = 1f;
        internal static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step * timeScale;
            timeD += deltaTime;
            // Grows by the same step as the game clock, ignoring timeScale, rather than by real
            // elapsed time as in Unity.
            realtimeSinceStartup += step;
        }
        internal static void Reset() { timeD = 0; deltaTime = 0; realtimeSinceStartup = 0; timeScale = 1f; frameCount = 0; }
    }

    public static class Input
    {
        internal static bool mouse, mouseDown;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static Vector3 position;

        /// <summary>
        /// Only the left button (0) ever reports; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static Vector3 mousePosition { get { return position; } }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values unless the host sets them, whereas Unity reports the real screen
        /// or window size.
        /// </summary>
        public static int width { get; internal set; } = 800;
        public static int height { get; internal set; } = 480;
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Print("Log: " + message); }
        public static void LogWarning(object message) { Host.Print("Warning: " + message); }
        public static void LogError(object message) { Host.Print("Error: " + message); }
        /// <summary>
        /// The context is dropped; Unity uses it to link the message to that object in the editor.
        /// </summary>
        public static void LogError(object message, Object context) { LogError(message); }
        // pauses Unity's editor; nothing to pause here
        public static void Break() { }
    }

    public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string dataPath = DefaultDataPath();
        public static string persistentDataPath = DefaultPersistentPath();
        public static bool runInBackground;
        public static int loadedLevel { get; internal set; }

        static string DefaultDataPath() { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); }
        static string DefaultPersistentPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "runner-game");
        }
        internal static void Reset() { platform = RuntimePlatform.LinuxPlayer; runInBackground = false; loadedLevel = 0; }

        /// <summary>
        /// The same form on every platform here, whereas Unity on Android gives a path inside the
        /// APK.
        /// </summary>
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        public static void Quit() { Host.quitRequested = true; }
        public static void LoadLevel(int index) { Host.LoadLevel(index); }
        public static void LoadLevel(string name) { Host.LoadLevel(Host.SceneIndex(name)); }
        public static void LoadLevelAdditive(string name) { Host.LoadLevelAdditive(name); }
        public static bool CanStreamedLevelBeLoaded(string name) { return Host.SceneIndex(name) >= 0; }
    }

    /// <summary>Values kept in one file under persistentDataPath, a line each: escaped key, then value.</summary>
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> Values()
        {
            if (loadedFrom == FilePath) return values;
            loadedFrom = FilePath;
            values.Clear();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                }
            return values;
        }

        static void Set(string key, string value)
        {
            Values()[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            // The whole file is rewritten on every Set, while Unity keeps changes in memory until
            // Save or quit.
            File.WriteAllLines(FilePath, values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }

        static string Get(string key) { string v; return Values().TryGetValue(key, out v) ? v : null; }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            int v; return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            float v; return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
    }
}
