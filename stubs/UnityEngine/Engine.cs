// Stand-in for the Unity engine's static services (not the engine): Application, Debug, Time,
// Screen, Input, PlayerPrefs, Resources, JsonUtility and the asset-bundle manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        // Setting: the launcher's data folder (the host sets it).
        public static string dataPath = Directory.GetCurrentDirectory();
        public static int targetFrameRate = -1;

        // The launcher's version, from its build file.
        public static string version =>
            typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        public static void Quit()
        {
            foreach (var behaviour in EngineHost.Behaviours())
                behaviour.SendMessage("OnApplicationQuit");
            EngineHost.Quitting = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Advances a fixed 1/30 s per frame whatever the real time, where Unity's follows the
        /// clock.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime => EngineHost.FrameTime;
    }

    public static class Screen
    {
        /// <summary>
        /// Stays 0 until SetResolution, where Unity reports the real window size.
        /// </summary>
        public static int width { get; private set; }
        public static int height { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum KeyCode { Return = 13 }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();

        // For the host: the key is down during the next frame.
        public static void PressKey(KeyCode key)
        {
            next.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }
    }

    // Kept in a JSON file, so a second start sees the first's values.
    public static class PlayerPrefs
    {
        // Setting: the file; by default PlayerPrefs.json in the data folder.
        public static string filePath;
        internal static Dictionary<string, JsonElement> values;

        static string FilePath => filePath ?? Path.Combine(Application.dataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values =>
            values ??= File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();

        /// <summary>
        /// A key stored by SetString makes GetInt32 throw here, where Unity returns the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) ? v.GetInt32() : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static void SetString(string key, string value) { Set(key, value); }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        /// <summary>
        /// Writes the file on every change; Unity writes at Save or at quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        // Setting: the folder of the resources; by default Resources/ beside the launcher.
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(folder, path + ".txt");
            // Only .txt files load, and only as TextAsset; Unity also reads .json, .bytes and
            // other text files, and loads other asset types.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file)) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file));
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return obj == null ? string.Empty : JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public class AssetBundleManifest : Object
    {
        readonly string[] bundles;
        internal AssetBundleManifest(string[] bundles) { this.bundles = bundles; }
        public string[] GetAllAssetBundles() { return (string[])bundles.Clone(); }
    }
}
