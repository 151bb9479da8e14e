/*
 * Builds a Unity ScrollRect with a clipping viewport child, a content view inside that viewport,
 * and two scrollbars that start hidden. Scrolling is expressed as ContentOffset, which is the
 * negated content position clamped between zero and MaxContentOffset. The offset setters, the top
 * and bottom helpers and ScrollTo all set the content position directly or through its animation.
 * ScrollTo finds the smallest offset change that brings a margin-widened rect into view.
 * EnsureVisible first converts a descendant's position into content coordinates. Layout only keeps
 * the viewport filling this view, so the content's size is up to callers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A viewport that scrolls its Content. ContentOffset is how far the content is scrolled, from its
    /// top-left corner, y going down.
    /// </summary>
    public class UIScrollView : UIView
    {
        private ScrollRect scrollRect;
        private UIView viewport;
        private UIView content;
        private UIScrollbar verticalScrollBar;
        private UIScrollbar horizontalScrollBar;

        public ScrollRect ScrollRectComponent => scrollRect != null ? scrollRect : scrollRect = GetComponent<ScrollRect>() ?? gameObject.AddComponent<ScrollRect>();

        public ScrollRect ParentScrollRectComponent { get; set; }

        public UIView Viewport => viewport != null ? viewport : viewport = Create<UIView>(transform, "viewport");

        public UIView Content => content != null ? content : content = Create<UIView>(Viewport.transform, "content");

        public UIScrollbar VerticalScrollBar => verticalScrollBar != null ? verticalScrollBar : verticalScrollBar = Create<UIScrollbar>(transform, "verticalScrollBar");

        public UIScrollbar HorizontalScrollBar => horizontalScrollBar != null ? horizontalScrollBar : horizontalScrollBar = Create<UIScrollbar>(transform, "horizontalScrollBar");

        public ScrollRect.ScrollRectEvent OnValueChanged => ScrollRectComponent.onValueChanged;

        public bool Horizontal
        {
            get => ScrollRectComponent.horizontal;
            set => ScrollRectComponent.horizontal = value;
        }

        public bool Vertical
        {
            get => ScrollRectComponent.vertical;
            set => ScrollRectComponent.vertical = value;
        }

        public ScrollRect.MovementType MovementType
        {
            get => ScrollRectComponent.movementType;
            set => ScrollRectComponent.movementType = value;
        }

        /// <summary>
        /// Space kept above and below a rect that EnsureVisible scrolls to.
        /// </summary>
        public Vector2 EnsureVisibleVerticalMargins { get; set; }

        /// <summary>
        /// Space kept left and right of a rect that EnsureVisible scrolls to.
        /// </summary>
        public Vector2 EnsureVisibleHorizontalMargins { get; set; }

        /// <summary>
        /// The content's excess over the viewport on each axis, or zero when the content is
        /// smaller. Content 300 high in a 200-high viewport gives 100.
        /// </summary>
        public Vector2 MaxContentOffset => new Vector2(Mathf.Max(0, Content.Width - Viewport.Width), Mathf.Max(0, Content.Height - Viewport.Height));

        public Vector2 ContentOffset
        {
            // Content moves up and left as it scrolls, so its position is the negated offset.
            get => -Content.Position;
            set
            {
                var max = MaxContentOffset;
                // Out-of-range values are clamped, so setting y to 150 with a maximum of 100
                // stores 100.
                Content.Position = -new Vector2(Mathf.Clamp(value.x, 0, max.x), Mathf.Clamp(value.y, 0, max.y));
            }
        }

        public float ContentOffsetX
        {
            get => ContentOffset.x;
            set => ContentOffset = new Vector2(value, ContentOffset.y);
        }

        public float ContentOffsetY
        {
            get => ContentOffset.y;
            set => ContentOffset = new Vector2(ContentOffset.x, value);
        }

        public void SetContentOffsetXAnimated(float offsetX)
        {
            var max = MaxContentOffset;
            // Clamps only x and keeps the current vertical offset.
            Content.SetPositionAnimated(-new Vector2(Mathf.Clamp(offsetX, 0, max.x), ContentOffset.y));
        }

        /// <summary>
        /// 1 with the content scrolled to its top, 0 at its bottom.
        /// </summary>
        public float VerticalNormalizedPosition
        {
            // Reports 1 (top) when there is nothing to scroll. An offset of 25 out of a maximum of
            // 100 gives 0.75.
            get => MaxContentOffset.y > 0 ? 1 - ContentOffsetY / MaxContentOffset.y : 1;
            set => ContentOffsetY = (1 - value) * MaxContentOffset.y;
        }

        public float ScrollbarThickness { get; private set; } = 6;

        public virtual void SetScrollbarThickness(float thickness)
        {
            ScrollbarThickness = thickness;
            NeedsLayoutChildren = true;
        }

        public void ScrollToTop(bool animated = false) => ScrollToY(0, animated);

        public void ScrollToBottom(bool animated = false) => ScrollToY(MaxContentOffset.y, animated);

        private void ScrollToY(float y, bool animated)
        {
            // Both callers pass 0 or MaxContentOffset.y, which are already in range, so the
            // animated branch sets the position directly.
            if (animated) Content.SetPositionAnimated(new Vector2(Content.Position.x, -y));
            else ContentOffsetY = y;
        }

        /// <summary>
        /// Scrolls the least that brings the rect, given in content coordinates, into the viewport.
        /// </summary>
        public void ScrollTo(Rect rect, bool animated)
        {
            var offset = ContentOffset;
            // Each margins vector widens the rect: its x is added before the rect, its y after it.
            offset.x = Fit(offset.x, rect.xMin - EnsureVisibleHorizontalMargins.x, rect.xMax + EnsureVisibleHorizontalMargins.y, Viewport.Width);
            offset.y = Fit(offset.y, rect.yMin - EnsureVisibleVerticalMargins.x, rect.yMax + EnsureVisibleVerticalMargins.y, Viewport.Height);
            if (animated)
            {
                var max = MaxContentOffset;
                // The animated branch clamps by hand, the same way the ContentOffset setter does
                // in the other branch.
                Content.SetPositionAnimated(-new Vector2(Mathf.Clamp(offset.x, 0, max.x), Mathf.Clamp(offset.y, 0, max.y)));
            }
            else
            {
                ContentOffset = offset;
            }
        }

        public virtual void EnsureVisible(UIRect rect)
        {
            // Does nothing for a null rect, or when its position relative to Content can't be
            // found. Otherwise it scrolls without animation.
            if (rect != null && rect.TryGetPositionInParent(Content, out var position))
            {
                ScrollTo(new Rect(position, rect.Size), false);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The viewport clips the content, and the ScrollRect is wired to the viewport and
            // content transforms so dragging moves the content.
            Viewport.MaskChildren = true;
            ScrollRectComponent.viewport = Viewport.RectTransform;
            ScrollRectComponent.content = Content.RectTransform;
            // Reading the lazy getters creates both scrollbars so they can be hidden straight
            // away.
            verticalScrollBar = VerticalScrollBar;
            horizontalScrollBar = HorizontalScrollBar;
            verticalScrollBar.Active = false;
            horizontalScrollBar.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Viewport.Position = Vector2.zero;
            // Only the viewport is sized; the content keeps the size callers give it, and that
            // size drives MaxContentOffset.
            Viewport.Size = Size;
        }

        /// <summary>
        /// Returns the least-movement offset that shows the span start to end in a window of length
        /// visible. With offset 100 and visible 200: span 50–120 gives 50, span 250–350 gives 150,
        /// and span 150–250 keeps 100. A span longer than the window aligns to its start.
        /// </summary>
        private static float Fit(float offset, float start, float end, float visible)
        {
            if (start < offset)
            {
                return start;
            }
            return end > offset + visible ? end - visible : offset;
        }
    }
}
