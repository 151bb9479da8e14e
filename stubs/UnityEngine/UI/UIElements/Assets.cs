// Stand-in for Unity's UI Toolkit assets and hosting (VisualTreeAsset, UIDocument, PanelSettings), UXML authoring (UxmlElement/UxmlAttribute, UxmlFactory/UxmlTraits) and drawing (MeshGenerationContext, Painter2D): they hold what is given, nothing is parsed or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    // A clone is a container named after the asset; an asset read from a .uxml file (Resources) fills it with an element
    // per tag (the UnityEngine.UIElements type of that name, else VisualElement) with its name, classes and text.
    public class VisualTreeAsset : ScriptableObject
    {
        internal string uxml;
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
            foreach (var e in System.Xml.Linq.XElement.Parse(uxml).Elements()) if (e.Name.LocalName != "Style") target.Add(Build(e));
        }

        static VisualElement Build(System.Xml.Linq.XElement e)
        {
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + e.Name.LocalName);
            var ve = type != null && typeof(VisualElement).IsAssignableFrom(type) ? (VisualElement)Activator.CreateInstance(type) : new VisualElement();
            ve.name = (string)e.Attribute("name");
            foreach (var c in ((string)e.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
            if (ve is TextElement text && e.Attribute("text") is { } value) text.text = value.Value;
            foreach (var child in e.Elements()) ve.Add(Build(child));
            return ve;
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

        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null)
        {
            var m = new MeshWriteData(vertexCount, indexCount);
            meshes.Add(m);
            return m;
        }
    }
}
