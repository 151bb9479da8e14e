// Stand-in for Unity's UI Toolkit assets and hosting (VisualTreeAsset, UIDocument, PanelSettings), UXML authoring (UxmlElement/UxmlAttribute, UxmlFactory/UxmlTraits) and drawing (MeshGenerationContext, Painter2D): they hold what is given; UXML read from Resources is parsed, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    // A clone is a container named after the asset. An asset read from a .uxml file (Resources) fills it with an element per tag,
    // the type of its namespace-qualified name (UnityEngine.UIElements for a bare name; the app's [UxmlElement] and UxmlFactory
    // classes too), else VisualElement. Each gets name, class, text, label, tooltip, focusable and picking-mode and the attributes
    // its type declares ([UxmlAttribute] members by their kebab-case names, a template one naming a .uxml file; UxmlTraits descriptions),
    // and from its style attribute its width and height (px or %) and the transition (transition-property, transition-duration) that a class change runs. <Instance template="T"> clones
    // the <Template name="T" src="..."> whose file, by its name alone, is read from the folder of the including file.
    public class VisualTreeAsset : ScriptableObject
    {
        internal string uxml, folder;
        public TemplateContainer Instantiate() => CloneTree();
        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer(name) { templateSource = this };
            CloneTree(container);
            return container;
        }
        public void CloneTree(VisualElement target)
        {
            if (uxml == null) return;
            var doc = XElement.Parse(uxml);
            var templates = doc.Elements().Where(e => e.Name.LocalName == "Template").ToDictionary(e => (string)e.Attribute("name") ?? "", e => (string)e.Attribute("src") ?? "");
            // Style elements are skipped, so no style sheet reaches the clone, unlike Unity, which
            // attaches the referenced style sheets to the cloned elements.
            foreach (var e in doc.Elements()) if (e.Name.LocalName is not ("Style" or "Template")) target.Add(Build(e, templates));
        }

        VisualElement Build(XElement e, Dictionary<string, string> templates)
        {
            var bag = new Attributes(e);
            VisualElement ve;
            if (e.Name.LocalName == "Instance")
            {
                var id = (string)e.Attribute("template") ?? "";
                var stem = templates.TryGetValue(id, out var src) ? System.IO.Path.GetFileNameWithoutExtension(src.Split('?')[0]) : null;
                var template = stem == null ? null : Resources.Load<VisualTreeAsset>(string.IsNullOrEmpty(folder) ? stem : folder + "/" + stem);
                ve = template != null ? template.CloneTree() : new TemplateContainer(id);
            }
            else ve = Create(e.Name.NamespaceName.Length > 0 ? e.Name.NamespaceName + "." + e.Name.LocalName : e.Name.LocalName, bag, folder);
            ve.name = (string)e.Attribute("name") ?? ve.name;
            foreach (var c in ((string)e.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
            if (ve is TextElement text && e.Attribute("text") is { } value) text.text = value.Value;
            if (e.Attribute("label") is { } label) ve.GetType().GetProperty("label", typeof(string))?.SetValue(ve, label.Value);
            if (e.Attribute("tooltip") is { } tooltip) ve.tooltip = tooltip.Value;
            if (bool.TryParse((string)e.Attribute("focusable"), out var focusable)) ve.focusable = focusable;
            if (Enum.TryParse<PickingMode>((string)e.Attribute("picking-mode"), true, out var picking)) ve.pickingMode = picking;
            // Only transition, width and height are read from an inline style here; Unity applies
            // every property the style attribute sets.
            foreach (var rule in ((string)e.Attribute("style") ?? "").Split(';').Select(r => r.Split(':', 2)).Where(r => r.Length == 2))
            {
                var setting = rule[1].Trim();
                if (rule[0].Trim() == "transition-property") ve.transitionProperties = setting.Split(',').Select(v => v.Trim()).ToArray();
                else if (rule[0].Trim() == "transition-duration")
                    ve.transitionSeconds = setting.EndsWith("ms") ? float.Parse(setting[..^2], CultureInfo.InvariantCulture) / 1000
                        : float.Parse(setting.TrimEnd('s'), CultureInfo.InvariantCulture);
                else if (rule[0].Trim() is "width" or "height")
                {
                    var length = setting.EndsWith('%') ? Length.Percent(float.Parse(setting[..^1], CultureInfo.InvariantCulture))
                        : new Length(float.Parse(setting.Replace("px", ""), CultureInfo.InvariantCulture));
                    if (rule[0].Trim() == "width") ve.style.width = length; else ve.style.height = length;
                }
            }
            // AttributeOverrides are dropped, so an instanced template keeps its own attribute
            // values, unlike Unity, which applies the overrides to the instance.
            foreach (var child in e.Elements()) if (child.Name.LocalName != "AttributeOverrides") ve.Add(Build(child, templates));
            return ve;
        }

        static VisualElement Create(string tag, IUxmlAttributes bag, string folder)
        {
            var types = ElementTypes();
            if (!types.TryGetValue(tag, out var type) && !types.TryGetValue("UnityEngine.UIElements." + tag, out type)) return new VisualElement();
            // Factories here always get CreationContext.Default, whose target and visualTreeAsset
            // are null, unlike Unity, which passes the asset being cloned.
            if (type.GetNestedType("UxmlFactory") is { IsAbstract: false } factory && factory.BaseType is { IsGenericType: true } b && b.GetGenericArguments()[0] == type)
                return (VisualElement)factory.GetMethod("Create", new[] { typeof(IUxmlAttributes), typeof(CreationContext) })!
                    .Invoke(Activator.CreateInstance(factory), new object[] { bag, CreationContext.Default });
            if (type.GetConstructor(Type.EmptyTypes) == null) return new VisualElement();
            var ve = (VisualElement)Activator.CreateInstance(type);
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var m in type.GetProperties(all).Cast<MemberInfo>().Concat(type.GetFields(all)))
            {
                if (m.GetCustomAttribute<UxmlAttributeAttribute>() is not { } a || !bag.TryGetAttributeValue(a.name ?? m.Name, out var v)) continue;
                var t = m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;
                object parsed;
                try { parsed = t == typeof(string) ? v : t == typeof(VisualTreeAsset) ? Asset(v, folder) : t.IsEnum ? Enum.Parse(t, v.Replace("-", ""), true) : Convert.ChangeType(v, t, CultureInfo.InvariantCulture); }
                catch (Exception x) when (x is FormatException or ArgumentException or InvalidCastException or OverflowException) { continue; }
                if (m is PropertyInfo prop) prop.SetValue(ve, parsed); else ((FieldInfo)m).SetValue(ve, parsed);
            }
            return ve;
        }

        // A template attribute names a .uxml file, read by its name alone from the folder of the including file, as Instance does.
        static VisualTreeAsset Asset(string src, string folder)
        {
            var stem = System.IO.Path.GetFileNameWithoutExtension(src.Split('?')[0]);
            return Resources.Load<VisualTreeAsset>(string.IsNullOrEmpty(folder) ? stem : folder + "/" + stem);
        }

        // Element types by namespace-qualified name, and by the name an [UxmlElement] gives, of every loaded assembly.
        static Dictionary<string, Type> elementTypes;
        static int assemblyCount;
        static Dictionary<string, Type> ElementTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (elementTypes != null && assemblies.Length == assemblyCount) return elementTypes;
            var found = new Dictionary<string, Type>();
            foreach (var asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException x) { types = x.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types.Where(t => typeof(VisualElement).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
                {
                    found[t.FullName!.Replace('+', '.')] = t;
                    if (t.GetCustomAttribute<UxmlElementAttribute>()?.name is { } n) found[t.Namespace is { } ns ? ns + "." + n : n] = found[n] = t;
                }
            }
            assemblyCount = assemblies.Length;
            return elementTypes = found;
        }

        // An element's attributes; a name matches whatever its case and dashes ("tile-size" is TileSize).
        sealed class Attributes : IUxmlAttributes
        {
            readonly XElement e;
            public Attributes(XElement e) { this.e = e; }
            static string Key(string s) => s.Replace("-", "").ToLowerInvariant();
            public bool TryGetAttributeValue(string attributeName, out string value)
            {
                value = e.Attributes().FirstOrDefault(a => Key(a.Name.LocalName) == Key(attributeName))?.Value;
                return value != null;
            }
        }
    }

    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }

    public class PanelSettings : ScriptableObject
    {
        public RenderTexture targetTexture { get; set; }
        public PanelScaleMode scaleMode { get; set; }
        public float scale { get; set; } = 1f;
        public float match { get; set; }
        public Vector2Int referenceResolution { get; set; } = new(1200, 800);
        public float sortingOrder { get; set; }
    }

    // Hosts one panel whose root holds a clone of the visual tree asset.
    public class UIDocument : MonoBehaviour
    {
        private VisualElement root;
        private VisualTreeAsset m_VisualTreeAsset;

        /// <summary>
        /// Held but never applied: the panel here gets no scale, render target or sort order from
        /// it, unlike Unity, where the panel settings decide these.
        /// </summary>
        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }

        public VisualTreeAsset visualTreeAsset
        {
            get => m_VisualTreeAsset;
            set
            {
                m_VisualTreeAsset = value;
                if (root == null) return;
                root.Clear();
                value?.CloneTree(root);
            }
        }

        // Runs the due scheduled items of all panels (once a frame whatever the number of documents), then this panel's layout pass.
        private void Update()
        {
            Scheduler.Tick(Time.frameCount);
            root?.UpdateLayout();
        }

        public VisualElement rootVisualElement
        {
            // The root is built on first read, with or without panelSettings, unlike Unity, which
            // builds it when the component is enabled and needs panel settings to attach it to a
            // panel.
            get
            {
                if (root != null) return root;
                root = new TemplateContainer(m_VisualTreeAsset?.name) { name = name + "-container" };
                root.AddToClassList("unity-ui-document__root");
                root.SetPanel(new Panel(root));
                m_VisualTreeAsset?.CloneTree(root);
                return root;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UxmlElementAttribute : Attribute
    {
        public UxmlElementAttribute() { }
        public UxmlElementAttribute(string name) { this.name = name; }
        public string name { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class UxmlAttributeAttribute : Attribute
    {
        public UxmlAttributeAttribute() { }
        public UxmlAttributeAttribute(string name) { this.name = name; }
        public string name { get; }
    }

    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    public struct CreationContext
    {
        public static readonly CreationContext Default = new();
        public VisualElement target { get; }
        public VisualTreeAsset visualTreeAsset { get; }
    }

    public struct UxmlChildElementDescription
    {
        public UxmlChildElementDescription(Type t) { elementName = t.Name; }
        public string elementName { get; }
    }

    public abstract class UxmlAttributeDescription
    {
        public string name { get; set; }
        public bool use { get; set; } = true;

        protected string GetValueFromBag(IUxmlAttributes bag, out bool found)
        {
            found = false;
            if (bag == null) return null;
            if (bag.TryGetAttributeValue(name, out var v)) { found = true; return v; }
            return null;
        }
    }

    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }
        protected abstract T Parse(string text);

        public T GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            var text = GetValueFromBag(bag, out var found);
            if (!found) return defaultValue;
            try { return Parse(text); }
            catch (FormatException) { return defaultValue; }
        }
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        protected override string Parse(string text) => text;
    }

    public class UxmlIntAttributeDescription : TypedUxmlAttributeDescription<int>
    {
        protected override int Parse(string text) => int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        protected override float Parse(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        protected override bool Parse(string text) => bool.Parse(text);
    }

    public class UxmlEnumAttributeDescription<T> : TypedUxmlAttributeDescription<T> where T : struct, IConvertible
    {
        protected override T Parse(string text) => Enum.TryParse<T>(text.Replace("-", ""), true, out var v) ? v : defaultValue;
    }

    public abstract class BaseUxmlTraits
    {
        public virtual IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription { get { yield break; } }
    }

    public class UxmlTraits : BaseUxmlTraits
    {
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }

    public class UxmlFactory<TCreatedType, TTraits> where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        protected TTraits m_Traits = new();

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new() { }

    public struct Vertex
    {
        public const float nearZ = -1f;
        public Vector3 position;
        public Color32 tint;
        public Vector2 uv;
    }

    // Holds the vertices and indices written into it.
    public class MeshWriteData
    {
        internal MeshWriteData(int vertexCount, int indexCount) { vertices = new Vertex[vertexCount]; indices = new ushort[indexCount]; }
        internal readonly Vertex[] vertices;
        internal readonly ushort[] indices;
        public void SetAllVertices(Vertex[] v) => Array.Copy(v, vertices, vertices.Length);
        public void SetAllIndices(ushort[] i) => Array.Copy(i, indices, indices.Length);
    }

    public enum LineJoin { Miter, Bevel, Round }

    // Records the path it is given as point lists; nothing is rasterised.
    public class Painter2D
    {
        private readonly List<Vector2> current = new();
        public List<List<Vector2>> strokes { get; } = new();
        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = Color.black;
        public LineJoin lineJoin { get; set; }
        public void BeginPath() => current.Clear();
        public void MoveTo(Vector2 p) => current.Add(p);
        public void LineTo(Vector2 p) => current.Add(p);
        public void Stroke() => strokes.Add(new List<Vector2>(current));
    }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement ve) { visualElement = ve; }
        public VisualElement visualElement { get; }
        public Painter2D painter2D { get; } = new();
        public List<MeshWriteData> meshes { get; } = new();

        /// <summary>
        /// The texture is ignored and the mesh only stores what is written into it; Unity draws the
        /// mesh with that texture.
        /// </summary>
        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null)
        {
            var m = new MeshWriteData(vertexCount, indexCount);
            meshes.Add(m);
            return m;
        }
    }
}
