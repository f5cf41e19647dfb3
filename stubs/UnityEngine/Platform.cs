// Stand-in for the engine's platform services: Screen, Input (the pointer's position), Application, RuntimePlatform,
// PlayerPrefs (kept in a JSON file the host chooses, written on Save) and Debug (prints to the console). A stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Screen
    {
        internal const int DefaultWidth = 1080;
        internal const int DefaultHeight = 1920;

        public static int width { get; internal set; } = DefaultWidth;

        public static int height { get; internal set; } = DefaultHeight;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static string version => "1.0";

        /// <summary>
        /// Always LinuxPlayer in this stub, whatever the host runs on; the engine reports the
        /// platform it is running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Only prints the address in this stub; the engine opens it with the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        public static void Quit() => Host.QuitRequested = true;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static string file;

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;

        public static void DeleteKey(string key) => values.Remove(key);

        public static void Save()
        {
            if (file != null)
            {
                File.WriteAllText(file, JsonSerializer.Serialize(values));
            }
        }

        // Chooses the file and loads what it holds; null keeps the values in memory only.
        internal static void UseFile(string path)
        {
            values.Clear();
            file = path;
            if (path != null && File.Exists(path))
            {
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)))
                {
                    values[kv.Key] = kv.Value;
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

        /// <summary>
        /// Both DrawLine overloads draw nothing here; the engine shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }
}
