// Stand-in for the small Unity namespaces (UnityEngine.Rendering, .SceneManagement, .Assertions, .TextCore, .Device, .Profiling, .Analytics, .Pool, .Purchasing; Unity.Mathematics, Unity.VisualScripting, Unity.Services.RemoteConfig): the members callers use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Provides small engine, math, pooling and remote-config types, most of them plain values or
    /// thin wrappers. Only ObjectPool and the lazily file-backed RuntimeConfig keep state.
    /// </summary>
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}

// Imported by files that use nothing from them; a namespace exists in an assembly only through a type.
namespace UnityEngine.SceneManagement { public struct Scene { public string name => "Main"; } }
namespace UnityEngine.Assertions { public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : "\n" + userMessage)) { } } }
namespace UnityEngine.TextCore { public struct FaceInfo { public string familyName { get; set; } } }

namespace UnityEngine.Device
{
    // The device's own screen values are the same plain values as UnityEngine.Screen.
    public static class Screen
    {
        public static int width => UnityEngine.Screen.width;
        public static Rect safeArea => UnityEngine.Screen.safeArea;
        public static ScreenOrientation orientation => UnityEngine.Screen.orientation;
    }
}

namespace UnityEngine.Profiling
{
    // Memory figures of this process, from the .NET runtime.
    public static class Profiler
    {
        /// <summary>
        /// These figures come from the .NET garbage collector and this process's working set, not
        /// from Unity's native allocators, so they differ from what a Unity player reports. The
        /// graphics driver figure is always 0.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetTotalReservedMemoryLong() => System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
    // The engine's analytics service is not rebuilt: events are not sent.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.AnalyticsDisabled;
    }
}

namespace UnityEngine.Pool
{
    public class ObjectPool<T> : IDisposable where T : class
    {
        readonly Stack<T> inactive;
        readonly Func<T> create;
        readonly Action<T> onGet, onRelease, onDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            onGet = actionOnGet; onRelease = actionOnRelease; onDestroy = actionOnDestroy; this.collectionCheck = collectionCheck; this.maxSize = maxSize;
            inactive = new Stack<T>(defaultCapacity);
        }
        public T Get()
        {
            T item;
            item = inactive.Count == 0 ? create() : inactive.Pop();
            onGet?.Invoke(item);
            return item;
        }
        public void Release(T element)
        {
            if (collectionCheck && inactive.Contains(element)) throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            onRelease?.Invoke(element);
            if (inactive.Count < maxSize) inactive.Push(element); else onDestroy?.Invoke(element);
        }
        public void Dispose()
        {
            foreach (var i in inactive) onDestroy?.Invoke(i);
            inactive.Clear();
        }
    }
}

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
}

namespace Unity.Mathematics
{
    [Serializable]
    public struct double3 : IEquatable<double3>
    {
        public double x, y, z;
        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static double3 operator +(double3 a, double3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator *(double3 a, double d) => new(a.x * d, a.y * d, a.z * d);
        public bool Equals(double3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is double3 d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }
}

namespace Unity.VisualScripting
{
    public static class LinqUtility
    {
        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> enumerable) => enumerable.Where(i => i != null && !(i is UnityEngine.Object o && !o));
    }
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Object uo) where T : UnityEngine.Component
            => uo switch { UnityEngine.GameObject g => g.AddComponent<T>(), UnityEngine.Component c => c.gameObject.AddComponent<T>(), _ => throw new NotSupportedException() };
    }
}

namespace Unity.Services.RemoteConfig
{
    // The remote-config service is not rebuilt: values come from <data>/persistent/remote-config.json when that file exists, else the caller's default.
    public sealed class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new();
        public RuntimeConfig appConfig { get; } = new();
    }
    public sealed class RuntimeConfig
    {
        Dictionary<string, System.Text.Json.JsonElement> values;
        Dictionary<string, System.Text.Json.JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                var p = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "remote-config.json");
                try { values = System.IO.File.Exists(p) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(System.IO.File.ReadAllText(p)) : null; }
                catch (System.Text.Json.JsonException e) { UnityEngine.Debug.LogException(e); }
                return values ??= new();
            }
        }
        public string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? (v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() : v.GetRawText()) : defaultValue;
    }
}
