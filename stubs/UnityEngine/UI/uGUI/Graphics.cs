// Stand-in for Unity's uGUI graphics (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, RectMask2D, Shadow/Outline, VertexHelper, CanvasScaler, GraphicRaycaster): components that hold their values; a dirty graphic rebuilds its mesh data when canvases render; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Holds the vertices and triangles a graphic builds.
    public class VertexHelper : IDisposable
    {
        private readonly List<(Vector3 position, Color32 color, Vector2 uv)> verts = new();
        private readonly List<int> indices = new();
        public int currentVertCount => verts.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => verts.Add((position, color, uv0));
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void Dispose() => Clear();
    }

    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private bool verticesDirty = true;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        /// <summary>
        /// An unset material gives null in this stub, whereas Unity's Graphic falls back to its
        /// default material.
        /// </summary>
        public virtual Material material { get; set; }
        public virtual Texture mainTexture => null;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetVerticesDirty() => verticesDirty = true;
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Here this only marks the vertices dirty, whereas Unity's UpdateGeometry rebuilds the
        /// mesh at once.
        /// </summary>
        protected virtual void UpdateGeometry() => SetVerticesDirty();

        // Rebuilt when canvases render, as the canvas update registry does.
        private void Rebuild()
        {
            if (!verticesDirty) return;
            using var vh = new VertexHelper();
            OnPopulateMesh(vh);
            // The populated vertices are discarded here, whereas Unity copies them into a mesh on
            // the canvas renderer.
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

        /// <summary>
        /// Both cross-fades set color at once and ignore the duration, whereas Unity tweens the
        /// canvas renderer's colour and leaves color as it was.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color = new Color(color.r, color.g, color.b, alpha);

        protected override void OnEnable() { SetVerticesDirty(); Canvas.willRenderCanvases += Rebuild; }
        protected override void OnDisable() => Canvas.willRenderCanvases -= Rebuild;
        protected override void OnRectTransformDimensionsChange() => SetVerticesDirty();
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    /// <summary>
    /// Shadow and Outline only hold their settings here, whereas Unity's versions add offset copies
    /// of the graphic's vertices.
    /// </summary>
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new(1f, -1f);
    }

    public class Outline : Shadow { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }

        private Sprite m_Sprite;
        private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetVerticesDirty(); } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool useSpriteMesh { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public override Texture mainTexture => sprite != null ? sprite.texture : null;

        public override void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Raw sprite pixels are used here, whereas Unity divides the sprite's size by its
            // pixels per unit over the canvas's reference pixels per unit.
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); } }
        public Rect uvRect { get; set; } = new(0f, 0f, 1f, 1f);
        public override Texture mainTexture => texture;

        public override void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    /// <summary>
    /// Nothing is clipped here, unlike Unity.
    /// </summary>
    public class RectMask2D : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1;
        public Vector2 referenceResolution { get; set; } = new(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }

        protected virtual void Update() => Handle();

        // Sets the canvas scale factor from the screen size as the chosen mode computes it.
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            switch (uiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                    canvas.scaleFactor = screenMatchMode switch
                    {
                        ScreenMatchMode.Expand => Mathf.Min(w, h),
                        ScreenMatchMode.Shrink => Mathf.Max(w, h),
                        _ => Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), matchWidthOrHeight)),
                    };
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    // Unity's default setting divides the dpi by 72, then scales by 96 over the
                    // reference pixels per unit.
                    canvas.scaleFactor = (Screen.dpi == 0 ? 96 : Screen.dpi) / 96;
                    break;
                default:
                    canvas.scaleFactor = scaleFactor;
                    break;
            }
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Unity returns null for an overlay canvas, and also for a camera canvas that has no
        /// camera.
        /// </summary>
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
                // Unity sorts hits by depth and tests through the event camera, whereas here world
                // corners are compared with screen points directly.
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null || !Contains(g.rectTransform, eventData.position)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position });
            }
        }
    }
}
