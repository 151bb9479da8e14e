// Stand-in for Unity's uGUI controls (UnityEngine.UI: Selectable, Navigation, Button, Toggle, ToggleGroup, Slider, Scrollbar, ScrollRect, Dropdown): they hold their values, raise their UnityEvents and move the selection on move events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new() { mode = Mode.Automatic };

        public bool Equals(Navigation other) => mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown &&
                                                selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
    }

    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new()
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };

        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor &&
                                            selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private static readonly List<Selectable> selectables = new();
        private bool m_Interactable = true;
        private bool hasSelection, isPointerInside, isPointerDown;

        public static Selectable[] allSelectablesArray => selectables.ToArray();
        public static int allSelectableCount => selectables.Count;

        public static int AllSelectablesNoAlloc(Selectable[] selectablesArray)
        {
            var n = Math.Min(selectablesArray.Length, selectables.Count);
            selectables.CopyTo(0, selectablesArray, 0, n);
            return n;
        }

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : isPointerDown ? SelectionState.Pressed : hasSelection ? SelectionState.Selected :
            isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        public virtual bool IsInteractable() => m_Interactable && (GetComponentInParent<CanvasGroup>() is not { } g || g.interactable);
        protected bool IsHighlighted() => IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection;
        protected bool IsPressed() => IsActive() && IsInteractable() && isPointerDown;

        protected override void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable()
        {
            if (!selectables.Contains(this)) selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            OnSetProperty();
        }

        protected override void OnDisable()
        {
            selectables.Remove(this);
            hasSelection = isPointerInside = isPointerDown = false;
            OnSetProperty();
        }

        private void OnSetProperty() => DoStateTransition(currentSelectionState, true);

        // Tints the target graphic with the state's colour, as the colour-tint transition does.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            var c = state switch
            {
                SelectionState.Highlighted => colors.highlightedColor,
                SelectionState.Pressed => colors.pressedColor,
                SelectionState.Selected => colors.selectedColor,
                SelectionState.Disabled => colors.disabledColor,
                _ => colors.normalColor,
            };
            targetGraphic.CrossFadeColor(c * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // The nearest active, interactable selectable whose centre lies in the direction, else the explicit target.
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var pos = transform.position;
            Selectable best = null;
            var bestScore = float.NegativeInfinity;
            foreach (var s in selectables)
            {
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                var v = s.transform.position - pos;
                var dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                var score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }

        private Selectable Find(Vector3 dir, Selectable explicitTarget, Navigation.Mode axis)
        {
            var nav = navigation;
            if (nav.mode == Navigation.Mode.Explicit) return explicitTarget;
            return (nav.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
        }

        public virtual Selectable FindSelectableOnLeft() => Find(Vector3.left, navigation.selectOnLeft, Navigation.Mode.Horizontal);
        public virtual Selectable FindSelectableOnRight() => Find(Vector3.right, navigation.selectOnRight, Navigation.Mode.Horizontal);
        public virtual Selectable FindSelectableOnUp() => Find(Vector3.up, navigation.selectOnUp, Navigation.Mode.Vertical);
        public virtual Selectable FindSelectableOnDown() => Find(Vector3.down, navigation.selectOnDown, Navigation.Mode.Vertical);

        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir switch
            {
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null,
            };
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
                eventData.Use();
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            OnSetProperty();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            OnSetProperty();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; OnSetProperty(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; OnSetProperty(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; OnSetProperty(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; OnSetProperty(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new();

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (value != null && IsActive()) value.RegisterToggle(this);
                if (value != null && isOn && IsActive()) value.NotifyToggleOn(this);
            }
        }

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { m_Group?.UnregisterToggle(this); base.OnDisable(); }

        private void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new();

        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (!m_Toggles.Contains(toggle)) throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            var old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray())
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue, m_MaxValue = 1, m_Value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback = true)
        {
            var v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            var step = wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;
            var horizontal = direction is Direction.LeftToRight or Direction.RightToLeft;
            var reverse = direction is Direction.RightToLeft or Direction.TopToBottom;
            var sign = (horizontal, eventData.moveDir) switch
            {
                (true, MoveDirection.Left) => -1, (true, MoveDirection.Right) => 1,
                (false, MoveDirection.Down) => -1, (false, MoveDirection.Up) => 1,
                _ => 0,
            };
            if (sign == 0) { base.OnMove(eventData); return; }
            Set(value + (reverse ? -sign : sign) * step);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }

        private float m_Value, m_Size = 0.2f;

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public int numberOfSteps { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new();
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public float value { get => m_Value; set => Set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            var v = Mathf.Clamp01(input);
            if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    // Holds the scroll position as normalised values and reports each change.
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 m_Normalized = new(0, 1);

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new();

        public Vector2 normalizedPosition
        {
            get => m_Normalized;
            set
            {
                var v = movementType == MovementType.Unrestricted ? value : new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == m_Normalized) return;
                m_Normalized = v;
                if (horizontalScrollbar != null) horizontalScrollbar.SetValueWithoutNotify(v.x);
                if (verticalScrollbar != null) verticalScrollbar.SetValueWithoutNotify(v.y);
                onValueChanged.Invoke(v);
            }
        }

        public float horizontalNormalizedPosition { get => m_Normalized.x; set => normalizedPosition = new Vector2(value, m_Normalized.y); }
        public float verticalNormalizedPosition { get => m_Normalized.y; set => normalizedPosition = new Vector2(m_Normalized.x, value); }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            var d = data.scrollDelta * scrollSensitivity * 0.01f;
            normalizedPosition = new Vector2(horizontal ? m_Normalized.x + d.x : m_Normalized.x, vertical ? m_Normalized.y + d.y : m_Normalized.y);
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int m_Value;

        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }
        public List<OptionData> options { get; set; } = new();
        public DropdownEvent onValueChanged { get; set; } = new();
        public bool IsExpanded { get; private set; }
        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            var v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (m_Value == v && options.Count > 0) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (captionText != null) captionText.text = data?.text ?? string.Empty;
            if (captionImage != null) { captionImage.sprite = data?.image; captionImage.enabled = data?.image != null; }
        }

        public void AddOptions(List<OptionData> newOptions) { options.AddRange(newOptions); RefreshShownValue(); }
        public void AddOptions(List<string> newOptions) { options.AddRange(newOptions.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> newOptions) { options.AddRange(newOptions.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() => IsExpanded = false;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
