// Stand-in for Unity's uGUI graphics (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, Text, Mask, RectMask2D, Shadow/Outline, VertexHelper, CanvasScaler, GraphicRaycaster): components that hold their values; nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Holds the vertices and triangles a graphic builds.
    public class VertexHelper : IDisposable
    {
        private readonly List<(Vector3 position, Color32 color, Vector4 uv)> verts = new();
        private readonly List<int> indices = new();
        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => verts.Add((position, color, uv0));
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => verts.Add((position, color, new Vector4(uv0.x, uv0.y, 0, 0)));
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void Dispose() => Clear();
    }

    public abstract class Graphic : UIBehaviour
    {
        protected Sprite m_Sprite;
        private Color m_Color = Color.white;
        private Material m_Material;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public virtual bool raycastTarget { get; set; } = true;
        public Vector4 raycastPadding { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public int depth => -1;
        public bool verticesDirty { get; private set; } = true;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() => verticesDirty = true;
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }

        // Builds the mesh through OnPopulateMesh, as the canvas would before rendering.
        public virtual void Rebuild()
        {
            if (!verticesDirty) return;
            using var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var m in GetComponents<BaseMeshEffect>()) m.ModifyMesh(vh);
            verticesDirty = false;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform != null ? rectTransform.rect : default;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha);
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color = new Color(color.r, color.g, color.b, alpha);

        protected override void OnEnable() => SetAllDirty();
        protected override void OnRectTransformDimensionsChange() => SetVerticesDirty();
    }

    public interface IMaskable { void RecalculateMasking(); }

    public abstract class MaskableGraphic : Graphic, IMaskable
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
        public virtual void RecalculateMasking() { }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        private Sprite m_OverrideSprite;
        private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite ?? sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool useSpriteMesh { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        public bool hasBorder => false;

        public override void SetNativeSize()
        {
            if (overrideSprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(overrideSprite.rect.width, overrideSprite.rect.height);
        }

        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        public Rect uvRect { get; set; } = new(0f, 0f, 1f, 1f);
        public override Texture mainTexture => texture;

        public override void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        protected string m_Text = string.Empty;

        public virtual string text { get => m_Text; set { if (m_Text == (value ?? string.Empty)) return; m_Text = value ?? string.Empty; SetVerticesDirty(); SetLayoutDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public override Texture mainTexture => null;

        public virtual int layoutPriority => 0;
    }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool MaskEnabled() => IsActive() && graphic != null;
    }

    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Rect canvasRect => rectTransform != null ? rectTransform.rect : default;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        public ScaleMode uiScaleMode { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100;
        public float scaleFactor { get; set; } = 1;
        public Vector2 referenceResolution { get; set; } = new(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96;
        public float defaultSpriteDPI { get; set; } = 96;
        public float dynamicPixelsPerUnit { get; set; } = 1;

        protected virtual void Update() => Handle();

        // Sets the canvas scale factor from the screen size as the chosen mode computes it.
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            switch (uiScaleMode)
            {
                case ScaleMode.ConstantPixelSize:
                    canvas.scaleFactor = scaleFactor;
                    break;
                case ScaleMode.ScaleWithScreenSize:
                    float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                    canvas.scaleFactor = screenMatchMode switch
                    {
                        ScreenMatchMode.Expand => Mathf.Min(w, h),
                        ScreenMatchMode.Shrink => Mathf.Max(w, h),
                        _ => Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), matchWidthOrHeight)),
                    };
                    break;
                default:
                    canvas.scaleFactor = (Screen.dpi == 0 ? fallbackScreenDPI : Screen.dpi) / defaultSpriteDPI;
                    break;
            }
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
        public override Camera eventCamera => GetComponent<Canvas>()?.worldCamera;

        private static bool Contains(RectTransform rt, Vector2 p)
        {
            var c = new Vector3[4];
            rt.GetWorldCorners(c);
            return p.x >= c[0].x && p.x <= c[2].x && p.y >= c[0].y && p.y <= c[2].y;
        }

        // Collects the raycast targets of this canvas whose rect holds the pointer position.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (var g in GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null || !Contains(g.rectTransform, eventData.position)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, index = resultAppendList.Count, screenPosition = eventData.position });
            }
        }
    }
}
