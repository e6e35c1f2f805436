// Stand-in for the Unity engine: Application, PlayerPrefs (in memory), Screen and SystemInfo of this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, Unknown = 43 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_DataPath;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static string bundleIdentifier { get { return identifier; } }
        public static string identifier { get; set; } = "com.game.client";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "";
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The project's src/ folder: the environment variable UNITY_DATA_PATH, else the nearest folder up from the program that holds src/Game.csproj.</summary>
        public static string dataPath
        {
            get
            {
                if (s_DataPath != null) return s_DataPath;
                s_DataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); s_DataPath == null && dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj"))) s_DataPath = Path.Combine(dir.FullName, "src");
                return s_DataPath ?? AppContext.BaseDirectory;
            }
        }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-persistent")).FullName; } }
        public static string temporaryCachePath { get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-cache")).FullName; } }

        public static string lastOpenedURL { get; private set; }
        /// <summary>
        /// The URL is only recorded for lastOpenedURL, unlike Unity, which hands it to the system
        /// to open. Quit likewise does nothing here, where a Unity player would exit.
        /// </summary>
        public static void OpenURL(string url) { lastOpenedURL = url; }
        public static void Quit() { }

        /// <summary>Calls each handler in turn; as in the engine, a handler's exception is written to the
        /// console and does not reach the code that logged.</summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            foreach (var handlers in new[] { logMessageReceivedThreaded, logMessageReceived })
            {
                if (handlers == null) continue;
                foreach (LogCallback handler in handlers.GetInvocationList())
                {
                    try { handler(condition, stackTrace, type); }
                    catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
                }
            }
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetFloat(string key, float value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_Values.Remove(key); }
        public static void DeleteAll() { s_Values.Clear(); }
        /// <summary>
        /// Save does nothing in this stub, and values are kept only in this process's memory,
        /// unlike Unity, which writes PlayerPrefs to lasting storage that outlives the program.
        /// </summary>
        public static void Save() { }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get { return 96f; } }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        /// <summary>
        /// The new size takes effect at once in this stub, whereas Unity applies a resolution
        /// change only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        /// <summary>
        /// This gives the machine name, unlike Unity, which returns a unique device identifier
        /// rather than the device's name.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string processorType { get { return "x86_64"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
