// Stand-in for the Unity engine's time, application, logging, saved preferences, screen and resources:
// not the engine, just enough for the TV console's scripts to run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>The frame clock: advanced by the player's frames, real time or a test's own steps.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        internal static double clock;

        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; frameCount = 0; clock = 0; }

        internal static void Advance(float step)
        {
            deltaTime = unscaledDeltaTime = step;
            clock += step;
            // Scaled and unscaled time are always equal here, as are the two deltas: this stub has
            // no timeScale, unlike Unity, where time and deltaTime follow Time.timeScale.
            time = unscaledTime = (float)clock;
            frameCount++;
        }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WebGLPlayer, WindowsEditor, OSXEditor, LinuxEditor }

    public static class Application
    {
        /// <summary>The built program's folder, unless the player is pointed elsewhere.</summary>
        public static string dataPath => Path.TrimEndingDirectorySeparator(Player.DataPath ?? AppContext.BaseDirectory);
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>A folder of this user's own, or the one TRIVIA_TV_DATA names, so tries and tests keep their own saves.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Player.PersistentDataPath;
                if (string.IsNullOrWhiteSpace(path)) path = Environment.GetEnvironmentVariable("TRIVIA_TV_DATA");
                if (string.IsNullOrWhiteSpace(path))
                {
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                    path = Path.Combine(root, Assembly.GetEntryAssembly()?.GetName().Name ?? "Player");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isEditor => false;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Raised on the way out, after OnApplicationQuit and before the scene is torn down.</summary>
        public static event Action quitting;
        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>OnApplicationQuit, then OnDisable/OnDestroy of everything, and the frame loop ends.</summary>
        public static void Quit() => Player.Quit();
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>The console: messages to standard output, warnings and errors to standard error.</summary>
    public static class Debug
    {
        /// <summary>Every message, for error reporting to pick up.</summary>
        internal static event Action<LogType, string, Exception> Logged;

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", null);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", null);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString() ?? "Null", exception);

        static void Write(LogType type, string text, Exception exception)
        {
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : "Exception: ") + text);
            try { Logged?.Invoke(type, text, exception); }
            catch (Exception e) { Console.Error.WriteLine("Error: reporting a log message failed: " + e.Message); }
        }
    }

    /// <summary>Small settings kept between launches, in a JSON file under persistentDataPath once saved.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Only ints and floats can be kept: this stub has no GetString or SetString, unlike
        /// Unity's PlayerPrefs, which also stores strings.
        /// </summary>
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new();
            public Dictionary<string, float> Floats { get; set; } = new();
        }

        static Store store;
        static readonly object gate = new();
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Store Loaded()
        {
            if (store != null) return store;
            try { store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable file, starting afresh: " + e.Message); }
            return store ??= new Store();
        }

        static T With<T>(Func<Store, T> read) { lock (gate) return read(Loaded()); }

        public static int GetInt(string key, int defaultValue = 0) => With(s => s.Ints.TryGetValue(key, out var v) ? v : defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => With(s => s.Floats.TryGetValue(key, out var v) ? v : defaultValue);
        public static void SetInt(string key, int value) => With(s => { s.Floats.Remove(key); return s.Ints[key] = value; });
        public static void SetFloat(string key, float value) => With(s => { s.Ints.Remove(key); return s.Floats[key] = value; });
        public static bool HasKey(string key) => With(s => s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key));
        public static void DeleteKey(string key) => With(s => s.Ints.Remove(key) | s.Floats.Remove(key));

        public static void Save()
        {
            lock (gate)
            {
                if (store == null) return;
                try { File.WriteAllText(FilePath, JsonSerializer.Serialize(store)); }
                catch (Exception e) { Debug.LogError("PlayerPrefs: could not save: " + e.Message); }
            }
        }

        internal static void Forget() { lock (gate) store = null; }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>Records what it is asked for: there is no window.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.Windowed);
    }

    public sealed class Display
    {
        public static Display main { get; } = new();
        /// <summary>
        /// Always 1920 by 1080 in this stub, unlike Unity, which reports the monitor's native
        /// resolution.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    /// <summary>The program's Resources folder: texts are read from it; audio is a silent placeholder (there is no art).</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new();

        public static T Load<T>(string path) where T : Object
        {
            lock (loaded)
            {
                var key = typeof(T).Name + ":" + path;
                if (loaded.TryGetValue(key, out var found) && found) return (T)found;
                // Only TextAsset and AudioClip are handled: any other type gives null whatever the
                // folder holds, and an AudioClip comes back for any path even when no file exists,
                // whereas Unity gives null only for an asset that is not there.
                Object asset = null;
                if (typeof(T) == typeof(TextAsset))
                {
                    // Only .json and .txt files are found as text here; Unity also imports other
                    // extensions, such as .csv, .xml and .bytes, as TextAssets.
                    foreach (var extension in new[] { ".json", ".txt" })
                    {
                        var file = Path.Combine(Application.dataPath, "Resources", path + extension);
                        if (File.Exists(file)) { asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) }; break; }
                    }
                }
                else if (typeof(T) == typeof(AudioClip)) asset = AudioClip.Silent(Path.GetFileName(path));
                if (asset != null) loaded[key] = asset;
                return (T)asset;
            }
        }

        internal static void Forget() { lock (loaded) loaded.Clear(); AddressableAssets.Addressables.Forget(); }
    }
}
