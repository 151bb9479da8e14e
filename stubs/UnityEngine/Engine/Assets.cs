// Stand-in for Unity's assets and scene-side render objects (Texture, Texture2D, RenderTexture, Sprite, Material, Shader, Font, TextAsset, AudioClip, Resources, Canvas, CanvasGroup, Camera): objects that hold their size and data; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, R8 = 16, RGB565 = 4, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        protected int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// This is always true here, even after Apply(..., true), whereas Unity marks such a
        /// texture unreadable and refuses CPU reads of it.
        /// </summary>
        public virtual bool isReadable => true;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        byte[] encoded;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { w = width; h = height; format = textureFormat; pixels = new Color32[Math.Max(0, width * height)]; }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount != 1, linear) { }
        /// <summary>
        /// The native texture pointer is ignored, so the result is a plain new texture of the given
        /// size rather than a wrapper of an existing one as in Unity; for the same reason
        /// UpdateExternalTexture does nothing.
        /// </summary>
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) => new(width, height, format, mipChain, linear);
        public void UpdateExternalTexture(IntPtr nativeTex) { }

        public bool Reinitialize(int width, int height) { w = width; h = height; pixels = new Color32[width * height]; return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Reinitialize(width, height); }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge, whatever wrapMode says, whereas
        /// Unity repeats them when the texture repeats; on a 4x4 texture GetPixel(5, -1) reads (3,
        /// 0).
        /// </summary>
        public Color GetPixel(int x, int y) => pixels.Length == 0 ? default : pixels[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
        public Color GetPixelBilinear(float u, float v)
        {
            if (pixels.Length == 0) return default;
            float fx = u * w - 0.5f, fy = v * h - 0.5f; int x0 = (int)MathF.Floor(fx), y0 = (int)MathF.Floor(fy); float tx = fx - x0, ty = fy - y0;
            // Only Repeat wraps here, and Mirror and MirrorOnce sample as Clamp, whereas Unity
            // mirrors.
            Color P(int x, int y) => wrapMode == TextureWrapMode.Repeat ? pixels[((y % h + h) % h) * w + (x % w + w) % w] : GetPixel(x, y);
            return Color.LerpUnclamped(Color.LerpUnclamped(P(x0, y0), P(x0 + 1, y0), tx), Color.LerpUnclamped(P(x0, y0 + 1), P(x0 + 1, y0 + 1), tx), ty);
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = c; }
        public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        { for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]); }
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        { for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) if (x + i >= 0 && y + j >= 0 && x + i < w && y + j < h) pixels[(y + j) * w + x + i] = colors[j * blockWidth + i]; }
        /// <summary>
        /// Pixels are kept in memory and nothing goes to a GPU, so Apply does nothing and writes
        /// are visible without it.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        // A render read back: nothing is drawn, so the frame is blank, opaque black as a rendered camera's target reads.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) =>
            SetPixels32(destX, destY, (int)source.width, (int)source.height, Enumerable.Repeat(new Color32(0, 0, 0, 255), (int)source.width * (int)source.height).ToArray());

        // Images keep their encoded bytes; the size is read from the PNG or JPEG header (pixels are not decoded: nothing is drawn).
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageHeader.TryGetSize(data, out var iw, out var ih)) return false;
            Reinitialize(iw, ih); encoded = data;
            return true;
        }
        /// <summary>
        /// Pixel writes made after a load are not in the result, and without a load the bytes are
        /// only a PNG header with the size, whereas Unity encodes the current pixels.
        /// </summary>
        public byte[] EncodeToPNG() => encoded ?? ImageHeader.EmptyPng(w, h);
        // No pixels are kept, so nothing is re-encoded: the loaded bytes, else a blank image.
        public byte[] EncodeToJPG(int quality = 75) => encoded ?? ImageHeader.EmptyPng(w, h);
    }

    static class ImageHeader
    {
        internal static bool TryGetSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') { w = Be(d, 16); h = Be(d, 20); return w > 0 && h > 0; }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    var m = d[i + 1]; var len = (d[i + 2] << 8) | d[i + 3];
                    if (m is >= 0xC0 and <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8]; return w > 0 && h > 0; }
                    i += 2 + len;
                }
            }
            return false;
        }
        static int Be(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        // A PNG header carrying the size, enough for a reader to learn it.
        internal static byte[] EmptyPng(int w, int h)
        {
            var b = new byte[24]; new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
            b[16] = (byte)(w >> 24); b[17] = (byte)(w >> 16); b[18] = (byte)(w >> 8); b[19] = (byte)w; b[20] = (byte)(h >> 24); b[21] = (byte)(h >> 16); b[22] = (byte)(h >> 8); b[23] = (byte)h;
            return b;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        bool created;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        /// <summary>
        /// No surface is made here, since Create only records a flag and always returns true.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new() { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border, name = texture ? texture.name : "" };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new();
        /// <summary>
        /// This is never null here, because any name gives a new shader, whereas Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
        public static int PropertyToID(string name) { lock (ids) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; } }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new();
        readonly HashSet<string> keywords = new();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; props = new(source.props); keywords = new(source.keywords); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        T Get<T>(int id) => props.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float v) => props[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => props[id] = v;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInt(string name, int v) => props[Shader.PropertyToID(name)] = (float)v;
        public void SetInt(int id, int v) => props[id] = (float)v;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color v) => props[Shader.PropertyToID(name)] = v;
        public void SetColor(int id, Color v) => props[id] = v;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int id) => Get<Color>(id);
        public void SetVector(string name, Vector4 v) => props[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => props[id] = v;
        public void SetTexture(string name, Texture t) => props[Shader.PropertyToID(name)] = t;
        public void SetTexture(int id, Texture t) => props[id] = t;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => Get<Texture>(id);
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public sealed class AudioClip : Object
    {
        float[] data = Array.Empty<float>();
        public int samples => channels == 0 ? 0 : data.Length / channels;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 || channels == 0 ? 0 : (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new() { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }
        public bool GetData(float[] values, int offsetSamples) { Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }
        internal static AudioClip FromBytes(string name, byte[] bytes) => new() { name = name, channels = 1, frequency = 44100, data = new float[bytes.Length / 2] };
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // Loads from a folder: SYDENOR_RESOURCES, else <data>/app/Resources. A path names a file without its extension.
    // Text files come as TextAsset, images as Texture2D/Sprite, audio as AudioClip, .uxml as VisualTreeAsset; a missing resource is null.
    // A prefab is no file: it is one the host added (AddPrefab), else null.
    public static class Resources
    {
        static readonly Dictionary<string, Object> prefabs = new();
        public static void AddPrefab(string path, Object prefab) { lock (cache) prefabs[path] = prefab; }
        static string Folder => Environment.GetEnvironmentVariable("SYDENOR_RESOURCES") ?? Path.Combine(Application.dataPath, "Resources");
        static readonly string[] images = { ".png", ".jpg", ".jpeg" };
        static readonly string[] audio = { ".wav", ".ogg", ".mp3" };
        static readonly Dictionary<(string, Type), Object> cache = new();

        static IEnumerable<string> Files(string path)
        {
            var full = Path.Combine(Folder, path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            var stem = Path.GetFileName(full);
            return Directory.EnumerateFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")).OrderBy(f => f);
        }
        static Object FromFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            if (images.Contains(ext) && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var tex = new Texture2D(2, 2) { name = name };
                if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return tex;
            }
            // Audio bytes are not decoded, so the clip is mono at 44100 Hz with one silent sample
            // per two bytes of the file, whereas Unity decodes the file; an 88200-byte file thus
            // gives a 1-second clip whatever its format.
            if (audio.Contains(ext) && type.IsAssignableFrom(typeof(AudioClip))) return AudioClip.FromBytes(name, File.ReadAllBytes(file));
            if (ext == ".uxml" && type.IsAssignableFrom(typeof(UIElements.VisualTreeAsset)))
                return new UIElements.VisualTreeAsset { name = name, uxml = File.ReadAllText(file), folder = Path.GetDirectoryName(Path.GetRelativePath(Folder, file))!.Replace('\\', '/') };
            if (!images.Contains(ext) && !audio.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(file)) { name = name };
            return null;
        }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (cache)
            {
                if (cache.TryGetValue((path, systemTypeInstance), out var hit) && hit) return hit;
                if (prefabs.TryGetValue(path, out var prefab) && systemTypeInstance.IsInstanceOfType(prefab)) return prefab;
                var o = Files(path).Select(f => FromFile(f, systemTypeInstance)).FirstOrDefault(x => x is not null);
                // The app's art is not part of the project: a missing image is a blank placeholder.
                if (o is null && systemTypeInstance != typeof(Object) && (systemTypeInstance == typeof(Sprite) || systemTypeInstance.IsAssignableFrom(typeof(Texture2D))))
                {
                    var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                    o = systemTypeInstance == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)) : tex;
                }
                if (o is not null) cache[(path, systemTypeInstance)] = o;
                return o;
            }
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Folder, path);
            if (!Directory.Exists(dir)) return Array.Empty<T>();
            return Directory.EnumerateFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f).Select(f => FromFile(f, typeof(T)) as T).Where(x => x is not null).ToArray();
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// The asset is loaded synchronously and the request is already complete on return, whereas
        /// Unity finishes a LoadAsync over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { var r = new ResourceRequest { asset = Load(path, type) }; r.Complete(); return r; }
        /// <summary>
        /// Nothing is unloaded and the cache keeps every loaded asset, whereas Unity frees assets
        /// that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    // A root canvas (not world space) sizes its RectTransform to the screen each frame, as Unity does; the loop then raises
    // preWillRenderCanvases/willRenderCanvases, where UI layout and graphics are brought up to date.
    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> all = new();
        public Canvas() { lock (all) all.Add(this); }
        internal static void RenderCanvases()
        {
            List<Canvas> live;
            lock (all) { all.RemoveAll(c => c.destroyed); live = all.Where(c => c.go is not null).ToList(); }
            foreach (var c in live) c.Fit();
            preWillRenderCanvases?.Invoke();
            willRenderCanvases?.Invoke();
        }
        // A root canvas that is not in world space covers the screen, from the moment it is made one (as in the engine, whose
        // rect is right before the first layout reads it).
        public RenderMode renderMode { get => mode; set { mode = value; Fit(); } }
        RenderMode mode;
        void Fit()
        {
            if (go is not null && isRootCanvas && renderMode != RenderMode.WorldSpace && transform is RectTransform rt)
            {
                var size = new Vector2(Screen.width, Screen.height) / (scaleFactor > 0 ? scaleFactor : 1);
                if (rt.sizeDelta != size || rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.zero)
                { rt.anchorMin = rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f); rt.sizeDelta = size; rt.anchoredPosition = size / 2; }
                rt.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            }
        }
        public float scaleFactor { get; set; } = 1;
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
        public static event Action preWillRenderCanvases;
        public static event Action willRenderCanvases;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new();
        public Camera() { cameras.Add(this); }
        /// <summary>
        /// Unity gives null when no enabled camera is tagged MainCamera, whereas this stub then
        /// falls back to the first active, enabled camera of any tag.
        /// </summary>
        public static Camera main => cameras.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault(c => c && c.isActiveAndEnabled);
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new(0.19215687f, 0.3019608f, 0.4745098f, 0);
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        Matrix4x4? projection;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projection.HasValue) return projection.Value;
                var m = new Matrix4x4(); float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                { float h = orthographicSize, w = h * aspect; m.m00 = 1 / w; m.m11 = 1 / h; m.m22 = -2 / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1; }
                else
                { var c = 1 / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2); m.m00 = c / aspect; m.m11 = c; m.m22 = -(f + n) / (f - n); m.m23 = -2 * f * n / (f - n); m.m32 = -1; }
                return m;
            }
            set => projection = value;
        }
        /// <summary>
        /// Nothing is drawn, and the target texture is left as it is.
        /// </summary>
        public void Render() { }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p);
            if (orthographic) return new Vector3(0.5f + l.x / (orthographicSize * aspect) / 2, 0.5f + l.y / orthographicSize / 2, l.z);
            var t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return l.z == 0 ? new Vector3(0.5f, 0.5f, 0) : new Vector3(0.5f + l.x / (l.z * t * aspect) / 2, 0.5f + l.y / (l.z * t) / 2, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 l;
            if (orthographic) l = new Vector3((s.x - pixelWidth / 2f) * 2 * orthographicSize / pixelHeight, (s.y - pixelHeight / 2f) * 2 * orthographicSize / pixelHeight, s.z);
            else { var f = pixelHeight / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2); l = new Vector3((s.x - pixelWidth / 2f) * s.z / f, (s.y - pixelHeight / 2f) * s.z / f, s.z); }
            return transform.TransformPoint(l);
        }
    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }
}
