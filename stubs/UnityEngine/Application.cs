// Stand-in for Unity's Application, Screen, SystemInfo, QualitySettings and iOS Device: this machine's values, no device.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Chinese = 6, Unknown = 42 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Settable, and LinuxPlayer unless set, where Unity's is read-only and names the running
        /// platform.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Lanes";
        public static string companyName { get; set; } = "Lanes";
        public static string identifier { get; set; } = "com.lanes.game";
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lanes");
        /// <summary>
        /// This, dataPath and streamingAssetsPath all give persistentDataPath, where Unity gives
        /// each its own folder.
        /// </summary>
        public static string temporaryCachePath { get { return persistentDataPath; } }
        public static string dataPath { get { return persistentDataPath; } }
        public static string streamingAssetsPath { get { return persistentDataPath; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string lastOpenedURL { get; private set; }

        internal static void Report(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }

        /// <summary>
        /// Only records and logs the URL, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("OpenURL " + url);
        }

        public static void Quit() { EngineLoop.QuitRequested = true; }

        /// <summary>
        /// Writes no file, unlike Unity, which saves a PNG.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }

        public static void CaptureScreenshot(string filename, int superSize) { }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static bool fullScreen { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed values here, where Unity reports the device's.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static int processorFrequency { get { return 2000; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static string deviceUniqueIdentifier { get; set; } = "host-device";
        public static string deviceModel { get { return "Host"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class QualitySettings
    {
        public static int currentLevel { get; private set; }

        public static void SetQualityLevel(int index) { currentLevel = index; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { currentLevel = index; }

        public static int GetQualityLevel() { return currentLevel; }
    }
}

namespace UnityEngine.iOS
{
    public static class Device
    {
        /// <summary>
        /// Only logs, where Unity on iOS may show the store's review prompt.
        /// </summary>
        public static void RequestStoreReview() { Debug.Log("RequestStoreReview"); }
    }
}
