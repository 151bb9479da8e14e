// Stand-in for Unity's scene-side engine parts (renderers, meshes, lights, colliders, physics, animator, audio, quality/render settings, Graphics, asset bundles, input, cursor, displays): plain state holders; nothing is drawn, played or simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] materials_ = Array.Empty<Material>();
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material material { get => materials_.FirstOrDefault(); set => materials_ = new[] { value }; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => materials_; set => materials_ = value ?? Array.Empty<Material>(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public Bounds bounds => new(transform.position, Vector3.zero);
        public int sortingOrder { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public bool receiveShadows { get; set; } = true;
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block ??= new MaterialPropertyBlock(); block.CopyFrom(properties); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
    }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; }
    public class LineRenderer : Renderer { public int positionCount { get; set; } }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new();
        internal void CopyFrom(MaterialPropertyBlock o) { values.Clear(); if (o != null) foreach (var p in o.values) values[p.Key] = p.Value; }
        public bool isEmpty => values.Count == 0;
        public void Clear() => values.Clear();
        public void SetFloat(string name, float v) => values[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => values[id] = v;
        public void SetColor(string name, Color v) => values[Shader.PropertyToID(name)] = v;
        public void SetColor(int id, Color v) => values[id] = v;
        public void SetVector(string name, Vector4 v) => values[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => values[id] = v;
        public void SetTexture(string name, Texture v) => values[Shader.PropertyToID(name)] = v;
        public void SetTexture(int id, Texture v) => values[id] = v;
        public float GetFloat(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0;
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;
        public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Color c ? c : default;
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) && v is Vector4 c ? c : default;
        public Texture GetTexture(int id) => values.TryGetValue(id, out var v) ? v as Texture : null;
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public sealed class Mesh : Object
    {
        readonly List<Vector3> vertices_ = new();
        readonly List<Vector2> uv_ = new();
        int[] indices = Array.Empty<int>();
        public MeshTopology topology { get; private set; }
        public Vector3[] vertices { get => vertices_.ToArray(); set { vertices_.Clear(); vertices_.AddRange(value); } }
        public Vector2[] uv { get => uv_.ToArray(); set { uv_.Clear(); uv_.AddRange(value); } }
        public int[] triangles { get => (int[])indices.Clone(); set { indices = (int[])value.Clone(); topology = MeshTopology.Triangles; } }
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector4[] tangents { get; set; } = Array.Empty<Vector4>();
        public int vertexCount => vertices_.Count;
        public Bounds bounds { get; set; }
        public void SetVertices(List<Vector3> v) { vertices_.Clear(); vertices_.AddRange(v); }
        public void SetVertices(Vector3[] v) { vertices_.Clear(); vertices_.AddRange(v); }
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) { uv_.Clear(); uv_.AddRange(v); } }
        public void SetUVs(int channel, Vector2[] v) { if (channel == 0) { uv_.Clear(); uv_.AddRange(v); } }
        public void SetIndices(int[] i, MeshTopology t, int submesh) { indices = (int[])i.Clone(); topology = t; }
        public void SetIndices(List<int> i, MeshTopology t, int submesh) => SetIndices(i.ToArray(), t, submesh);
        public void SetTriangles(int[] t, int submesh) => SetIndices(t, MeshTopology.Triangles, submesh);
        public void Clear() { vertices_.Clear(); uv_.Clear(); indices = Array.Empty<int>(); normals = Array.Empty<Vector3>(); }
        public void RecalculateBounds()
        {
            if (vertices_.Count == 0) { bounds = default; return; }
            var b = new Bounds(vertices_[0], Vector3.zero); foreach (var v in vertices_) b.Encapsulate(v); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices_.Count];
            if (topology == MeshTopology.Triangles)
                for (int i = 0; i + 2 < indices.Length; i += 3)
                {
                    var f = Vector3.Cross(vertices_[indices[i + 1]] - vertices_[indices[i]], vertices_[indices[i + 2]] - vertices_[indices[i]]);
                    n[indices[i]] += f; n[indices[i + 1]] += f; n[indices[i + 2]] += f;
                }
            normals = n.Select(v => v.normalized).ToArray();
        }
        public void RecalculateTangents() => tangents = normals.Select(v => { var t = Vector3.Cross(v, Vector3.up); if (t.sqrMagnitude < 1e-6f) t = Vector3.Cross(v, Vector3.right); t.Normalize(); return new Vector4(t.x, t.y, t.z, 1); }).ToArray();
    }
    public sealed class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1;
        public int cullingMask { get; set; } = -1;
        public int renderingLayerMask { get; set; } = 1;
    }
    public sealed class ReflectionProbe : Behaviour { public int RenderProbe() => 0; public float intensity { get; set; } = 1; }

    public class Collider : Component { public bool enabled { get; set; } = true; public bool isTrigger { get; set; } public Bounds bounds => new(transform.position, Vector3.zero); }
    public sealed class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
    public sealed class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }
    // No physics scene is simulated: a ray meets nothing.
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new(0, -9.81f, 0);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
    }

    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>(); }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
        public bool IsName(string name) => Animator.StringToHash(name) == fullPathHash || Animator.StringToHash(name) == shortNameHash;
    }
    // Keeps its parameters and current state; no clip is sampled.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> values = new();
        readonly Dictionary<int, AnimatorStateInfo> states = new();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isInitialized => runtimeAnimatorController;
        public AnimatorControllerParameter[] parameters => values.Keys.Select(k => new AnimatorControllerParameter { name = names.TryGetValue(k, out var n) ? n : k.ToString(), type = values[k] switch { bool => AnimatorControllerParameterType.Bool, int => AnimatorControllerParameterType.Int, _ => AnimatorControllerParameterType.Float } }).ToArray();
        public int parameterCount => values.Count;
        static readonly Dictionary<int, string> names = new();
        public static int StringToHash(string name) { var h = name.GetHashCode(StringComparison.Ordinal); lock (names) names[h] = name; return h; }
        public void SetFloat(string name, float v) => values[StringToHash(name)] = v;
        public void SetFloat(int id, float v) => values[id] = v;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0;
        public void SetBool(string name, bool v) => values[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => values[id] = v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => values.TryGetValue(id, out var v) && v is bool b && b;
        public void SetInteger(string name, int v) => values[StringToHash(name)] = v;
        public void SetInteger(int id, int v) => values[id] = v;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => values.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => values[StringToHash(name)] = true;
        public void ResetTrigger(string name) => values.Remove(StringToHash(name));
        public bool HasState(int layerIndex, int stateID) => runtimeAnimatorController;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => states[Math.Max(layer, 0)] = new AnimatorStateInfo { fullPathHash = stateNameHash, shortNameHash = stateNameHash, normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime, speed = speed };
        public void CrossFade(string stateName, float duration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int stateHash, float duration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateHash, layer, normalizedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : default;
        public void Update(float deltaTime)
        {
            foreach (var k in states.Keys.ToList()) { var s = states[k]; s.normalizedTime += deltaTime * speed; states[k] = s; }
        }
        public void Rebind() { values.Clear(); states.Clear(); }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }
    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> events_ = new();
        public float length { get; set; }
        public float frameRate { get; set; } = 60;
        public bool legacy { get; set; }
        public AnimationEvent[] events { get => events_.ToArray(); set { events_.Clear(); events_.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => events_.Add(evt);
    }
    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying { get; private set; }
        public bool Play() => isPlaying = clip;
        public void Stop() => isPlaying = false;
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip c, float volumeScale = 1) { }
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum ShadowProjection { CloseFit, StableFit }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }
    public static class QualitySettings
    {
        static int level;
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, names.Length - 1);
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 40;
        public static int shadowCascades { get; set; } = 2;
        public static float shadowCascade2Split { get; set; } = 1f / 3;
        public static Vector3 shadowCascade4Split { get; set; } = new(0.067f, 0.2f, 0.467f);
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get => masterTextureLimit; set => masterTextureLimit = value; }
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static float ambientIntensity { get; set; } = 1;
        public static Color ambientLight { get; set; } = new(0.2f, 0.2f, 0.2f, 1);
        public static bool fog { get; set; }
    }
    public static class DynamicGI { public static void UpdateEnvironment() { } }

    // Nothing is drawn: a blit keeps the destination's size and content.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, Texture dest) { }
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    // Asset bundles are the engine's own binary format: none can be read here (Unity answers null for an unreadable bundle).
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError($"Unable to read header from archive file: {path}");
            return null;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { var r = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; r.Complete(); return r; }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
        public T LoadAsset<T>(string name) where T : Object => null;
        public Object[] LoadAllAssets() => Array.Empty<Object>();
        public AssetBundleRequest LoadAllAssetsAsync() { var r = new AssetBundleRequest(); r.Complete(); return r; }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { var r = new AssetBundleRequest(); r.Complete(); return r; }
        public string[] GetAllAssetNames() => Array.Empty<string>();
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }
    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }
    public class AssetBundleRequest : ResourceRequest { public Object[] allAssets => asset is null ? Array.Empty<Object>() : new[] { asset }; }
    public sealed class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() => Array.Empty<string>();
        public string[] GetAllDependencies(string assetBundleName) => Array.Empty<string>();
    }

    // No input device is read: buttons are up, the pointer rests at the origin.
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        public static int touchCount => 0;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButton(string buttonName) => false;
        public static float GetAxis(string axisName) => 0;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKey(KeyCode key) => false;
    }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, A = 97, D = 100, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, F1 = 282, LeftShift = 304, LeftControl = 306, Mouse0 = 323 }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
    public sealed class Display
    {
        public static Display[] displays { get; } = { new() };
        public static Display main => displays[0];
        public bool active { get; private set; } = true;
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public void Activate() => active = true;
    }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local)) return false;
            return rect.rect.Contains(local);
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = cam ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0)) : new Vector3(screenPoint.x, screenPoint.y, 0);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
    }

    public struct RectInt
    {
        public int x, y, width, height;
        public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public int xMin => Math.Min(x, x + width);
        public int yMin => Math.Min(y, y + height);
        public int xMax => Math.Max(x, x + width);
        public int yMax => Math.Max(y, y + height);
        public Vector2Int position => new(x, y);
        public Vector2Int size => new(width, height);
        public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;
    }

    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new() { mask = i };
        public static int NameToLayer(string layerName) => layerName switch { "Default" => 0, "TransparentFX" => 1, "Ignore Raycast" => 2, "Water" => 4, "UI" => 5, _ => -1 };
        public static string LayerToName(int layer) => layer switch { 0 => "Default", 1 => "TransparentFX", 2 => "Ignore Raycast", 4 => "Water", 5 => "UI", _ => "" };
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }
}
