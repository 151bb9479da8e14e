// Stand-in for Unity's scene-side engine parts (renderers, meshes, lights, colliders, physics, animator, audio, quality/render settings, Graphics, asset bundles, input, cursor, displays): plain state holders; nothing is drawn, played or simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Holds renderer, mesh, light, animator and audio state so that code using these engine types
    /// can run without drawing, playing or simulating anything.
    /// </summary>
    public class Renderer : Component
    {
        Material[] materials_ = Array.Empty<Material>();
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Reading material returns the first shared entry itself, unlike Unity, which hands back a
        /// per-renderer copy.
        /// </summary>
        public Material material { get => materials_.FirstOrDefault(); set => materials_ = new[] { value }; }
        public Material[] materials { get => materials_; set => materials_ = value ?? Array.Empty<Material>(); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block ??= new MaterialPropertyBlock(); block.CopyFrom(properties); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new();
        internal void CopyFrom(MaterialPropertyBlock o) { values.Clear(); if (o != null) foreach (var p in o.values) values[p.Key] = p.Value; }
        public void SetColor(string name, Color v) => values[Shader.PropertyToID(name)] = v;
        public void SetColor(int id, Color v) => values[id] = v;
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public sealed class Mesh : Object
    {
        readonly List<Vector3> vertices_ = new();
        readonly List<Vector2> uv_ = new();
        int[] indices = Array.Empty<int>();
        MeshTopology topology;
        Vector3[] normals = Array.Empty<Vector3>();
        Vector4[] tangents = Array.Empty<Vector4>();
        public void SetVertices(List<Vector3> v) { vertices_.Clear(); vertices_.AddRange(v); }
        public void SetVertices(Vector3[] v) { vertices_.Clear(); vertices_.AddRange(v); }
        /// <summary>
        /// Only UV channel 0 is kept in this stub; other channels are dropped, unlike Unity, which
        /// stores several UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) { uv_.Clear(); uv_.AddRange(v); } }
        public void SetUVs(int channel, Vector2[] v) { if (channel == 0) { uv_.Clear(); uv_.AddRange(v); } }
        /// <summary>
        /// The submesh argument is ignored in this stub: each call replaces the single index list,
        /// unlike Unity, which keeps one list per submesh.
        /// </summary>
        public void SetIndices(int[] i, MeshTopology t, int submesh) { indices = (int[])i.Clone(); topology = t; }
        public void SetIndices(List<int> i, MeshTopology t, int submesh) => SetIndices(i.ToArray(), t, submesh);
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
        /// <summary>
        /// Tangents come from each normal crossed with up (or right when parallel), with no UVs
        /// involved, unlike Unity, which derives them from the UVs.
        /// </summary>
        public void RecalculateTangents() => tangents = normals.Select(v => { var t = Vector3.Cross(v, Vector3.up); if (t.sqrMagnitude < 1e-6f) t = Vector3.Cross(v, Vector3.right); t.Normalize(); return new Vector4(t.x, t.y, t.z, 1); }).ToArray();
    }
    public sealed class MeshFilter : Component { public Mesh mesh { get; set; } }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1;
        public int cullingMask { get; set; } = -1;
        public int renderingLayerMask { get; set; } = 1;
    }
    public sealed class ReflectionProbe : Behaviour { public int RenderProbe() => 0; }

    /// <summary>
    /// The bounds are a zero-size box at the transform position, whatever the collider's shape,
    /// unlike Unity, which encloses the collider.
    /// </summary>
    public class Collider : Component { public Bounds bounds => new(transform.position, Vector3.zero); }
    public sealed class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; }
    public sealed class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }
    // No physics scene is simulated: a ray meets nothing.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }

    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>(); }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
    }
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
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
        /// <summary>
        /// Any state counts as present once a controller is set, unlike Unity, which checks the
        /// controller's actual states.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => runtimeAnimatorController;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => states[Math.Max(layer, 0)] = new AnimatorStateInfo { fullPathHash = stateNameHash, normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime };
        public void CrossFade(string stateName, float duration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateName, layer, normalizedTime);
        /// <summary>
        /// The duration is ignored in this stub: a cross-fade jumps to the state at once, as Play
        /// does.
        /// </summary>
        public void CrossFade(int stateHash, float duration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateHash, layer, normalizedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : default;
        public void Update(float deltaTime)
        {
            // The time grows by raw seconds times speed and is never divided by clip length,
            // unlike Unity, where 1 marks one full loop.
            foreach (var k in states.Keys.ToList()) { var s = states[k]; s.normalizedTime += deltaTime * speed; states[k] = s; }
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
    }
    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> events_ = new();
        public float length { get; set; }
        public AnimationEvent[] events { get => events_.ToArray(); set { events_.Clear(); events_.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => events_.Add(evt);
    }
    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Once a clip is set, the source stays playing with no end, unlike Unity, which stops when
        /// a non-looping clip finishes.
        /// </summary>
        public void Play() => isPlaying = clip;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum ShadowProjection { CloseFit, StableFit }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }
    public static class QualitySettings
    {
        static int level;
        /// <summary>
        /// Only the index is kept in this stub; none of the settings below change, unlike Unity,
        /// which applies the chosen level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, 2);
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 40;
        public static int shadowCascades { get; set; } = 2;
        public static Vector3 shadowCascade4Split { get; set; } = new(0.067f, 0.2f, 0.467f);
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int masterTextureLimit { get; set; }
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static float ambientIntensity { get; set; } = 1;
    }
    public static class DynamicGI { public static void UpdateEnvironment() { } }

    // Nothing is drawn: a blit keeps the destination's size and content.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, Texture dest) { }
    }

    // Asset bundles are the engine's own binary format: none can be read here (Unity answers null for an unreadable bundle).
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError($"Unable to read header from archive file: {path}");
            return null;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
        public T LoadAsset<T>(string name) where T : Object => null;
        public Object[] LoadAllAssets() => Array.Empty<Object>();
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }
    public class AssetBundleCreateRequest : AsyncOperation { }
    public class AssetBundleRequest : ResourceRequest { }
    public sealed class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName) => Array.Empty<string>();
    }

    // The old input manager reads the Input System's mouse (the player's): the pointer rests where it was moved last; buttons are up.
    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.Mouse.current?.position.ReadValue() ?? Vector2.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static float GetAxis(string axisName) => 0;
    }
    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        static Texture2D image;
        static Vector2 spot;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { image = texture; spot = hotspot; }
        public static bool visible { get; set; } = true;
    }
    public sealed class Display
    {
        public static Display[] displays { get; } = { new() };
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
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
    }

    public struct RectInt
    {
        public int x, y, width, height;
        public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public int xMin => Math.Min(x, x + width);
        public int yMin => Math.Min(y, y + height);
        public int xMax => Math.Max(x, x + width);
        public int yMax => Math.Max(y, y + height);
        public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;
    }
}
