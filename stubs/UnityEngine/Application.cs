// Stand-in for the Unity engine: Application, Time, Input, Debug, Screen, QualitySettings, Resources.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor,
        WebGLPlayer, tvOS
    }

    public enum SystemLanguage
    {
        Arabic, Chinese, Czech, Danish, Dutch, English, Finnish, French, German, Greek, Hungarian, Indonesian,
        Italian, Japanese, Korean, Norwegian, Polish, Portuguese, Romanian, Russian, Spanish, Swedish, Turkish,
        Ukrainian, Vietnamese, Unknown
    }

    public enum KeyCode
    {
        None, Escape
    }

    public enum ShadowQuality
    {
        Disable, HardOnly, All
    }

    public static class Application
    {
        /// <summary>UNITY_PERSISTENT_DATA_PATH, else LocalApplicationData/CargoGame; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CargoGame");
                }

                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>UNITY_DATA_PATH, else a Data folder next to the program.</summary>
        public static string dataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Data") : path;
            }
        }

        /// <summary>Android unless UNITY_PLATFORM names another RuntimePlatform member.</summary>
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), true, out RuntimePlatform platform)
                ? platform
                : RuntimePlatform.Android;

        /// <summary>The current UI culture's language, or Unknown.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (!culture.IsNeutralCulture && culture.Parent.Name != "") culture = culture.Parent;
                return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Sends OnApplicationQuit, then sets UnityPlayer.QuitRequested (the host's loop ends).</summary>
        public static void Quit() => UnityPlayer.Quit();
    }

    public static class Time
    {
        private static float _timeScale = 1f;
        internal static double Scaled;

        public static float timeScale
        {
            get { return _timeScale; }
            set
            {
                UnityPlayer.MainThreadOnly("set_timeScale");
                _timeScale = Math.Max(0f, value);
            }
        }

        /// <summary>UnityPlayer.FrameStep scaled by timeScale.</summary>
        public static float deltaTime => UnityPlayer.FrameStep * _timeScale;

        internal static int frameCount;
    }

    public static class Input
    {
        public static int touchCount => UnityPlayer.TouchCount;

        /// <summary>True during the frame after UnityPlayer.ReleaseKey(key).</summary>
        public static bool GetKeyUp(KeyCode key) => UnityPlayer.KeysUp.Contains(key);
    }

    /// <summary>Writes through UnityPlayer.Log.</summary>
    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception.Message);

        private static void Write(string prefix, object message) => UnityPlayer.Log?.Invoke(prefix + (message ?? "Null"));
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
    }

    public static class Resources
    {
        /// <summary>Every live object of the type: assets, prefabs and scene objects.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = UnityPlayer.Assets.OfType<T>().ToList();
            foreach (var go in UnityPlayer.Objects)
            {
                if (go is T match) found.Add(match);
                found.AddRange(go.Components.OfType<T>());
            }

            return found.ToArray();
        }
    }
}
