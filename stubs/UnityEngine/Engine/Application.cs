// Stand-in for Unity's host services (UnityEngine.Application, Debug, PlayerPrefs, Screen, SystemInfo, JsonUtility, Random): plain values and files under one data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Spanish = 34, Unknown = 42 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum StackTraceLogType { None, ScriptOnly, Full }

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
        public static string consoleLogPath => Path.Combine(Data, "Player.log");
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : OperatingSystem.IsAndroid() ? RuntimePlatform.Android : OperatingSystem.IsIOS() ? RuntimePlatform.IPhonePlayer : RuntimePlatform.LinuxPlayer;
        public static string version => Environment.GetEnvironmentVariable("SYDENOR_APP_VERSION") ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
        public static string unityVersion => "6000.0.0f1";
        public static string productName => "Sydenor";
        public static string companyName => "Sydenor";
        public static string identifier => "com.sydenor.app";
        public static string absoluteURL => "";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isMobilePlatform => platform is RuntimePlatform.Android or RuntimePlatform.IPhonePlayer;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<string> deepLinkActivated;
        public static event Action lowMemory;
        public static event Action<bool> focusChanged;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && wantsToQuit.GetInvocationList().Cast<Func<bool>>().Any(f => !f())) return;
            Environment.ExitCode = exitCode;
            Player.quitRequested = true;
        }
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (logMessageReceived != null) { if (Player.IsMainThread) logMessageReceived(condition, stackTrace, type); else Player.Post(() => logMessageReceived?.Invoke(condition, stackTrace, type)); }
        }
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void SetStackTraceLogType(LogType type, StackTraceLogType st) { }
    }

    public static class Debug
    {
        public static bool isDebugBuild => Environment.GetEnvironmentVariable("SYDENOR_DEBUG_BUILD") == "1";
        public static bool developerConsoleVisible { get; set; }
        static void Write(LogType type, object message, Object context)
        {
            var text = message?.ToString() ?? "Null";
            var line = $"[{type}] {text}";
            if (type is LogType.Error or LogType.Exception or LogType.Assert) Console.Error.WriteLine(line); else Console.WriteLine(line);
            Application.RaiseLog(text, type is LogType.Exception or LogType.Error ? Environment.StackTrace : "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            Console.Error.WriteLine($"[Exception] {exception}");
            Application.RaiseLog($"{exception?.GetType().Name}: {exception?.Message}", exception?.StackTrace ?? "", LogType.Exception);
        }
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
        public static void Break() { }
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
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) Values.Remove(key); }
        public static void DeleteAll() { lock (gate) Values.Clear(); }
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
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate => (int)refreshRateRatio.value;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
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
        public static float dpi => 96;
        public static Rect safeArea => new(0, 0, w, h);
        public static Resolution currentResolution => new() { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout) { displayLayout.Clear(); displayLayout.Add(mainWindowDisplayInfo); }
        public static DisplayInfo mainWindowDisplayInfo => new() { name = "Display 1", width = w, height = h, refreshRate = currentResolution.refreshRateRatio, workArea = new RectInt(0, 0, w, h) };
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, FullScreenMode mode) { w = width; h = height; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
    }
    public struct DisplayInfo
    {
        public string name;
        public int width, height;
        public RefreshRate refreshRate;
        public RectInt workArea;
    }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
        public static string deviceUniqueIdentifier
        {
            get
            {
                var p = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(p)) File.WriteAllText(p, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(p).Trim();
            }
        }
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "None";
        public static string graphicsDeviceVendor => "None";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    // Hands on to System.Text.Json with fields included, as Unity's serializer works on fields.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new() { IncludeFields = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
        static readonly JsonSerializerOptions pretty = new(options) { WriteIndented = true };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options);
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, options);
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            var fresh = FromJson(json, objectToOverwrite.GetType());
            if (fresh == null) return;
            using var doc = JsonDocument.Parse(json);
            foreach (var p in doc.RootElement.EnumerateObject())
            {
                var f = objectToOverwrite.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) f.SetValue(objectToOverwrite, f.GetValue(fresh));
            }
        }
    }

    public static class Random
    {
        static System.Random rng = new();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static Vector2 insideUnitCircle { get { var a = value * 2 * MathF.PI; var r = MathF.Sqrt(value); return new Vector2(MathF.Cos(a) * r, MathF.Sin(a) * r); } }
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } public UnityException(string message, Exception inner) : base(message, inner) { } }
    public class MissingReferenceException : Exception { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }
    public class MissingComponentException : Exception { public MissingComponentException() { } public MissingComponentException(string message) : base(message) { } }
}
