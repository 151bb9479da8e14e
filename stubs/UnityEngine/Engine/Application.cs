// Stand-in for Unity's host services (UnityEngine.Application, Debug, PlayerPrefs, Screen, SystemInfo, Random, FrameTimingManager): plain values and files under one data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        static string dataFolder;
        internal static void SetDataFolder(string folder)
        {
            dataFolder = Path.GetFullPath(folder ?? Environment.GetEnvironmentVariable("SYDENOR_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data"));
            foreach (var d in new[] { persistentDataPath, temporaryCachePath, dataPath, streamingAssetsPath }) Directory.CreateDirectory(d);
        }
        static string Data { get { if (dataFolder == null) SetDataFolder(null); return dataFolder; } }

        public static string persistentDataPath => Path.Combine(Data, "persistent");
        public static string temporaryCachePath => Path.Combine(Data, "cache");
        public static string dataPath => Path.Combine(Data, "app");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        // SYDENOR_PLATFORM names the player's platform (a RuntimePlatform name); else it follows the OS.
        public static RuntimePlatform platform =>
            Enum.TryParse<RuntimePlatform>(Environment.GetEnvironmentVariable("SYDENOR_PLATFORM"), out var named) ? named :
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : OperatingSystem.IsAndroid() ? RuntimePlatform.Android : OperatingSystem.IsIOS() ? RuntimePlatform.IPhonePlayer : RuntimePlatform.LinuxPlayer;
        public static string version => Environment.GetEnvironmentVariable("SYDENOR_APP_VERSION") ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
        public static string absoluteURL => "";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform is RuntimePlatform.Android or RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;
        // Any interface that is up counts, loopback too: the app's servers may be stand-ins on this machine.
        public static NetworkReachability internetReachability => System.Linq.Enumerable.Any(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(),
            i => i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static event Action quitting;
        public static event Action<string> deepLinkActivated;
        public static event Action lowMemory;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            Environment.ExitCode = exitCode;
            Player.quitRequested = true;
        }
        internal static void RaiseQuitting() => quitting?.Invoke();
        /// <summary>
        /// Unity hands the URL to the system to open, for example in a browser, but this stub only
        /// prints it with the time of day to standard output.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} PLAYER opens URL {url}");
    }

    public static class Debug
    {
        public static bool isDebugBuild => Environment.GetEnvironmentVariable("SYDENOR_DEBUG_BUILD") == "1";
        static void Write(LogType type, object message, Object context)
        {
            var line = $"[{type}] {message?.ToString() ?? "Null"}";
            if (type is LogType.Error or LogType.Exception or LogType.Assert) Console.Error.WriteLine(line); else Console.WriteLine(line);
        }
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) => Console.Error.WriteLine($"[Exception] {exception}");
    }

    // Kept as JSON in <data>/persistent/PlayerPrefs.json; written by Save() and on quit.
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static readonly object gate = new();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                try { values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; }
                catch (JsonException e) { Debug.LogException(e); }
                return values ??= new Dictionary<string, JsonElement>();
            }
        }
        static void Set<T>(string key, T value) { lock (gate) Values[key] = JsonSerializer.SerializeToElement(value); }
        static T Get<T>(string key, T fallback)
        {
            lock (gate)
            {
                if (!Values.TryGetValue(key, out var e)) return fallback;
                try { return e.Deserialize<T>(); } catch (JsonException) { return fallback; }
            }
        }
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void Save()
        {
            lock (gate)
            {
                if (values == null) return;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }
    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    // Nothing is drawn: the screen is a set of plain values (SYDENOR_SCREEN=WIDTHxHEIGHT, default 1920x1080).
    public static class Screen
    {
        static int w = 1920, h = 1080;
        static Screen()
        {
            var s = Environment.GetEnvironmentVariable("SYDENOR_SCREEN")?.Split('x');
            if (s?.Length == 2 && int.TryParse(s[0], out var a) && int.TryParse(s[1], out var b)) { w = a; h = b; }
        }
        public static int width => w;
        public static int height => h;
        /// <summary>
        /// This is a fixed 96 here, whereas Unity reports the display's own density.
        /// </summary>
        public static float dpi => 96;
        /// <summary>
        /// This is always the whole screen in this stub, whereas on devices with notches or rounded
        /// corners Unity gives a smaller rectangle.
        /// </summary>
        public static Rect safeArea => new(0, 0, w, h);
        public static Resolution currentResolution => new() { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout) { displayLayout.Clear(); displayLayout.Add(new DisplayInfo { name = "Display 1", width = w, height = h, refreshRate = currentResolution.refreshRateRatio }); }
                /// <summary>
                /// The new size is seen at once here, whereas Unity applies a resolution change
                /// only after the current frame is done.
                /// </summary>
                public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; fullScreen = fullscreen; }
    }
    public struct DisplayInfo
    {
        public string name;
        public int width, height;
        public RefreshRate refreshRate;
    }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class SystemInfo
    {
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// The processor architecture stands in for the model here, whereas Unity names the
        /// device's hardware model.
        /// </summary>
        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
        /// <summary>
        /// This is a random identifier saved in the data folder on first read, so it lasts only as
        /// long as that file does, whereas Unity derives it from the device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var p = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(p)) File.WriteAllText(p, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(p).Trim();
            }
        }
        /// <summary>
        /// This gives only the architecture here, whereas Unity gives the processor's name.
        /// </summary>
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "None";
        public static string graphicsDeviceVendor => "None";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public static class Random
    {
        static System.Random rng = new();
        /// <summary>
        /// NextDouble never reaches 1, so this value lies in [0, 1), whereas Unity's can also be 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// The maximum is excluded here, as with value, whereas Unity's float Range can return max
        /// itself; for min 2 and max 4 the result is at least 2 and below 4.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public class MissingReferenceException : Exception { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }

    // Crash reports of earlier sessions: this host records none.
    public sealed class CrashReport
    {
        public DateTime time { get; }
        public string text { get; }
        public static CrashReport[] reports => Array.Empty<CrashReport>();
        public static void RemoveAll() { }
    }

    public enum TouchScreenKeyboardType { Default = 0, NumbersAndPunctuation = 2, DecimalPad = 11 }

    // The on-screen keyboard: this host has none.
    public static class TouchScreenKeyboard
    {
        public static bool visible => false;
    }

    public struct FrameTiming
    {
        public double cpuMainThreadFrameTime;
        public double cpuRenderThreadFrameTime;
        public double gpuFrameTime;
    }

    // The host measures no frames here, so no timings are ever captured.
    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings) => 0;
    }
}
