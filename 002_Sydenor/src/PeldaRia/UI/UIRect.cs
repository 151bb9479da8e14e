using System;
using System.Collections;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect laid out by code. Coordinates are in the parent rect, from its top-left corner, y going
    /// down: Left and Top place the rect, Right and Bottom its far edges. Initialize builds the
    /// children once; LayoutChildren places them whenever NeedsLayoutChildren is set (a change of size
    /// sets it), at the end of the frame or by LayoutChildrenIfNeeded.
    /// </summary>
    public class UIRect : UIBehaviourWithLog
    {
        public enum LayoutChildrenModeType
        {
            /// <summary>Any change of size lays the children out again.</summary>
            Size,
            /// <summary>Only a change of width lays the children out again.</summary>
            Width,
            /// <summary>Only a change of height lays the children out again.</summary>
            Height
        }

        /// <summary>
        /// A position far outside any screen, for rects that must not be seen.
        /// </summary>
        public static readonly Vector2 InactivePosition = new Vector2(-100000, -100000);

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private bool initialized;
        private float alpha = 1;
        private FloatAnimation alphaAnimation;
        private Coroutine alphaCoroutine;
        private Coroutine positionAnimation;
        private Coroutine sizeAnimation;
        private Coroutine scaleAnimation;

        public Action SizeChanged;

        public LayoutChildrenModeType LayoutChildrenMode { get; set; } = LayoutChildrenModeType.Size;

        public bool NeedsLayoutChildren { get; set; }

        public static T Create<T>(Transform parent = null, string name = null) where T : UIRect
        {
            var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            var rect = go.AddComponent<T>();
            rect.EnsureInitialized();
            return rect;
        }

        public static T Create<T>(string name) where T : UIRect => Create<T>(null, name);

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = transform as RectTransform;
                    if (rectTransform != null)
                    {
                        // Top-left anchor and pivot: anchoredPosition is (Left, -Top).
                        var size = rectTransform.rect.size;
                        rectTransform.anchorMin = new Vector2(0, 1);
                        rectTransform.anchorMax = new Vector2(0, 1);
                        rectTransform.pivot = new Vector2(0, 1);
                        rectTransform.sizeDelta = size;
                    }
                }
                return rectTransform;
            }
        }

        public T AddComponent<T>() where T : Component => gameObject.AddComponent<T>();

        public Transform Parent
        {
            get => transform.parent;
            set => transform.SetParent(value, false);
        }

        public UIRect ParentRect => transform.parent != null ? transform.parent.GetComponent<UIRect>() : null;

        public Vector2 ParentSize => transform.parent is RectTransform parent ? parent.rect.size : Vector2.zero;

        public bool Active
        {
            get => gameObject.activeSelf;
            set
            {
                if (gameObject.activeSelf != value)
                {
                    gameObject.SetActive(value);
                }
            }
        }

        public bool ActiveInHierarchy => gameObject.activeInHierarchy;

        /// <summary>
        /// The other side of Active: a hidden rect's object is inactive, so it is not seen, takes no input and is
        /// left out of GetLowestItemBottom until Active or Hidden = false shows it again.
        /// </summary>
        public bool Hidden
        {
            get => !Active;
            set => Active = !value;
        }

        public float Alpha
        {
            get => alpha;
            set
            {
                alpha = value;
                ApplyAlpha();
            }
        }

        public Vector2 Size
        {
            get => RectTransform.sizeDelta;
            set
            {
                var old = RectTransform.sizeDelta;
                if (old == value)
                {
                    return;
                }
                RectTransform.sizeDelta = value;
                OnSizeChanged(old, value);
            }
        }

        public float Width
        {
            get => Size.x;
            set => Size = new Vector2(value, Size.y);
        }

        public float Height
        {
            get => Size.y;
            set => Size = new Vector2(Size.x, value);
        }

        public Vector2 Position
        {
            get
            {
                var p = RectTransform.anchoredPosition;
                return new Vector2(p.x, -p.y);
            }
            set => RectTransform.anchoredPosition = new Vector2(value.x, -value.y);
        }

        public float Left
        {
            get => Position.x;
            set => Position = new Vector2(value, Position.y);
        }

        public float Top
        {
            get => Position.y;
            set => Position = new Vector2(Position.x, value);
        }

        public float Right
        {
            get => Left + Width;
            set => Left = value - Width;
        }

        public float Bottom
        {
            get => Top + Height;
            set => Top = value - Height;
        }

        public float CenterX
        {
            get => Left + Width / 2;
            set => Left = value - Width / 2;
        }

        public float CenterY
        {
            get => Top + Height / 2;
            set => Top = value - Height / 2;
        }

        public Vector2 Center
        {
            get => new Vector2(CenterX, CenterY);
            set => Position = value - Size / 2;
        }

        public float Z
        {
            get => transform.localPosition.z;
            set
            {
                var p = transform.localPosition;
                transform.localPosition = new Vector3(p.x, p.y, value);
            }
        }

        public Vector3 Scale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        /// <summary>
        /// Places the point (selfX, selfY) of this rect, in fractions of its size, on the point
        /// (parentX, parentY) of the parent's rect less the insets. Layout() centres the rect.
        /// </summary>
        public void Layout(float parentX = 0.5f, float parentY = 0.5f, float selfX = 0.5f, float selfY = 0.5f,
            float left = 0, float top = 0, float right = 0, float bottom = 0)
        {
            var parentSize = ParentSize;
            var innerWidth = parentSize.x - left - right;
            var innerHeight = parentSize.y - top - bottom;
            Position = new Vector2(left + parentX * innerWidth - selfX * Width, top + parentY * innerHeight - selfY * Height);
        }

        /// <summary>
        /// Layout with parts left unset: a null part stays at 0, the top left that these rects are
        /// placed from.
        /// </summary>
        public void Layout(float? parentX, float? parentY, float? selfX, float? selfY, float? left, float? top,
            float? right = null, float? bottom = null) =>
            Layout(parentX ?? 0, parentY ?? 0, selfX ?? 0, selfY ?? 0, left ?? 0, top ?? 0, right ?? 0, bottom ?? 0);

        /// <summary>
        /// The bottom edge of the lowest active child rect, for fitting the height to the children.
        /// </summary>
        public float GetLowestItemBottom()
        {
            var bottom = 0f;
            foreach (Transform child in transform)
            {
                var rect = child.GetComponent<UIRect>();
                if (rect != null && rect.Active)
                {
                    bottom = Mathf.Max(bottom, rect.Bottom);
                }
            }
            return bottom;
        }

        public void StretchToParentSize()
        {
            Position = Vector2.zero;
            Size = ParentSize;
        }

        /// <summary>
        /// Fits the size to the content; a plain rect has no content and keeps its size.
        /// </summary>
        public virtual void TrimSize()
        {
        }

        public void SetAsFirstSibling() => transform.SetAsFirstSibling();

        public void SetAsLastSibling() => transform.SetAsLastSibling();

        public void SetSiblingIndex(int index) => transform.SetSiblingIndex(index);

        public int GetSiblingIndex() => transform.GetSiblingIndex();

        /// <summary>
        /// The position of this rect's top-left corner in the rect of an ancestor.
        /// </summary>
        public bool TryGetPositionInParent(UIRect ancestor, out Vector2 position)
        {
            position = Vector2.zero;
            var current = this;
            while (current != null && current != ancestor)
            {
                position = current.Position + Vector2.Scale(position, current.Scale);
                current = current.ParentRect;
            }
            return current != null && current == ancestor;
        }

        /// <summary>
        /// The product of the scales between this rect and an ancestor, the ancestor's own left out.
        /// </summary>
        public Vector3 GetScaleInParent(UIRect ancestor)
        {
            var scale = Vector3.one;
            for (var current = this; current != null && current != ancestor; current = current.ParentRect)
            {
                scale = Vector3.Scale(scale, current.Scale);
            }
            return scale;
        }

        /// <summary>
        /// The position of this rect in the screen that holds it.
        /// </summary>
        public bool TryGetPositionOnScreen(out Vector2 position, out UIScreen screen)
        {
            screen = GetComponentInParent<UIScreen>();
            position = Vector2.zero;
            return screen != null && TryGetPositionInParent(screen, out position);
        }

        public void LayoutChildrenIfNeeded()
        {
            if (!NeedsLayoutChildren || !initialized)
            {
                return;
            }
            NeedsLayoutChildren = false;
            LayoutChildren();
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void LayoutChildren()
        {
        }

        protected override void Start()
        {
            base.Start();
            EnsureInitialized();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            LayoutChildrenIfNeeded();
        }

        public void SetAlphaAnimated(float targetAlpha, float duration = 0.3f, Action optCompletion = null)
        {
            StopAlphaAnimation();
            var animation = alphaAnimation = new FloatAnimation(Alpha, targetAlpha, duration);
            alphaCoroutine = Animate(duration, t => Alpha = Mathf.Lerp(animation.From, animation.TargetValue, t), () =>
            {
                alphaAnimation = null;
                alphaCoroutine = null;
                optCompletion?.Invoke();
            });
        }

        public void SetPositionAnimated(Vector2 targetPosition, float duration = 0.3f, Action optCompletion = null)
        {
            StopPositionAnimation();
            var from = Position;
            positionAnimation = Animate(duration, t => Position = Vector2.Lerp(from, targetPosition, t), optCompletion);
        }

        public void SetSizeAnimated(Vector2 targetSize, float duration = 0.3f, Action optCompletion = null)
        {
            StopCoroutineIfAny(ref sizeAnimation);
            var from = Size;
            sizeAnimation = Animate(duration, t => Size = Vector2.Lerp(from, targetSize, t), optCompletion);
        }

        public void SetScaleAnimated(Vector3 targetScale, float duration = 0.3f, Action optCompletion = null)
        {
            StopCoroutineIfAny(ref scaleAnimation);
            var from = Scale;
            scaleAnimation = Animate(duration, t => Scale = Vector3.Lerp(from, targetScale, t), optCompletion);
        }

        /// <summary> The running alpha animation, whose TargetValue may still be changed; null when none runs. </summary>
        public FloatAnimation GetAlphaAnimation() => alphaAnimation;

        public void StopAlphaAnimation()
        {
            alphaAnimation = null;
            StopCoroutineIfAny(ref alphaCoroutine);
        }

        public void StopPositionAnimation() => StopCoroutineIfAny(ref positionAnimation);

        private float animationsEnd;

        public bool IsAnimating => Time.unscaledTime < animationsEnd;

        public void StopAllAnimations()
        {
            animationsEnd = 0;
            StopAlphaAnimation();
            StopPositionAnimation();
            StopCoroutineIfAny(ref sizeAnimation);
            StopCoroutineIfAny(ref scaleAnimation);
            foreach (var name in new System.Collections.Generic.List<string>(namedAnimations.Keys))
            {
                StopAnimation(name);
            }
        }

        private readonly System.Collections.Generic.Dictionary<string, Coroutine> namedAnimations = new();

        /// <summary>
        /// Runs an animation of a property kept under its name, replacing one of the same name.
        /// </summary>
        protected void AnimateNamed(string name, float duration, Action<float> step, Action completion = null)
        {
            StopAnimation(name);
            var coroutine = Animate(duration, step, completion);
            if (coroutine != null)
            {
                namedAnimations[name] = coroutine;
            }
        }

        public void StopAnimation(string name)
        {
            if (namedAnimations.TryGetValue(name, out var coroutine))
            {
                StopCoroutineIfAny(ref coroutine);
                namedAnimations.Remove(name);
            }
        }

        internal void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            _ = RectTransform;
            Initialize();
            NeedsLayoutChildren = true;
        }

        // A size given from outside (a screen's canvas sized to the display, a stretched parent) comes in here, as Unity
        // sends it: the children are placed again.
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            NeedsLayoutChildren = true;
        }

        private void OnSizeChanged(Vector2 old, Vector2 size)
        {
            if (LayoutChildrenMode == LayoutChildrenModeType.Size
                || LayoutChildrenMode == LayoutChildrenModeType.Width && !Mathf.Approximately(old.x, size.x)
                || LayoutChildrenMode == LayoutChildrenModeType.Height && !Mathf.Approximately(old.y, size.y))
            {
                NeedsLayoutChildren = true;
            }
            SizeChanged?.Invoke();
        }

        private void ApplyAlpha()
        {
            if (canvasGroup == null)
            {
                if (Mathf.Approximately(alpha, 1))
                {
                    return;
                }
                canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = alpha;
        }

        private Coroutine Animate(float duration, Action<float> step, Action completion)
        {
            if (duration <= 0 || !gameObject.activeInHierarchy)
            {
                step(1);
                completion?.Invoke();
                return null;
            }
            animationsEnd = Mathf.Max(animationsEnd, Time.unscaledTime + duration);
            return StartCoroutine(Animation(duration, step, completion));
        }

        private static IEnumerator Animation(float duration, Action<float> step, Action completion)
        {
            for (float elapsed = 0; elapsed < duration; elapsed += Time.unscaledDeltaTime)
            {
                step(Mathf.SmoothStep(0, 1, elapsed / duration));
                yield return null;
            }
            step(1);
            completion?.Invoke();
        }

        private void StopCoroutineIfAny(ref Coroutine coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        /// <summary>Scales width and height alike; depth keeps its scale.</summary>
        public void SetScaleXY(float scale) => Scale = new Vector3(scale, scale, Scale.z);
    }
}
