// Stand-in for Unity's UI Toolkit controls (Label, Button, Clickable, fields, Toggle, sliders, ScrollView, ProgressBar, Image, ToggleButtonGroup): plain value holders that send ChangeEvent and click on ClickEvent/NavigationSubmitEvent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement m_Target;
        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set
            {
                if (m_Target != null) UnregisterCallbacksFromTarget();
                m_Target = value;
                if (m_Target != null) RegisterCallbacksOnTarget();
            }
        }
    }

    public abstract class MouseManipulator : Manipulator
    {
    }

    public abstract class PointerManipulator : MouseManipulator { }

    // Clicks on ClickEvent and NavigationSubmitEvent of its target.
    public class Clickable : PointerManipulator
    {
        public event Action clicked;

        public Clickable(Action handler) { clicked = handler; }
        /// <summary>
        /// delay and interval are ignored, so holding the pointer never repeats the click, unlike
        /// Unity's Clickable, which repeats it at that interval after the delay.
        /// </summary>
        public Clickable(Action handler, long delay, long interval) : this(handler) { }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<ClickEvent>(OnClick);
            target.RegisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<ClickEvent>(OnClick);
            target.UnregisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        private void OnClick(ClickEvent evt) => Invoke(evt);
        private void OnSubmit(NavigationSubmitEvent evt) => Invoke(evt);

        protected void Invoke(EventBase evt)
        {
            if (target is { enabledInHierarchy: false }) return;
            clicked?.Invoke();
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not CallbackEventHandler handler) return false;
            handler.RegisterCallback(callback);
            return true;
        }
    }

    public class BindableElement : VisualElement
    {
        public string bindingPath { get; set; }
    }

    public class TextElement : BindableElement, INotifyValueChanged<string>
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                var old = m_Text;
                m_Text = value;
                using var e = ChangeEvent<string>.GetPooled(old, value);
                e.target = this;
                SendEvent(e);
            }
        }

        /// <summary>
        /// Always false, since no text is laid out here; in Unity it is true when the shown text is
        /// cut short with an ellipsis.
        /// </summary>
        public bool isElided => false;
        string INotifyValueChanged<string>.value { get => text; set => text = value; }
        public void SetValueWithoutNotify(string newValue) => m_Text = newValue;
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty) { }
        public Label(string text) { SetValueWithoutNotify(text); }
    }

    public class Button : TextElement
    {
        private Clickable m_Clickable;

        public Button() : this(null) { }
        public Button(Action clickEvent)
        {
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                if (m_Clickable != null) RemoveManipulator(m_Clickable);
                m_Clickable = value;
                if (m_Clickable != null) AddManipulator(m_Clickable);
            }
        }

        public event Action clicked
        {
            add => clickable.clicked += value;
            remove => clickable.clicked -= value;
        }

        public Background iconImage { get; set; }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
        public Rect uv { get; set; } = new(0, 0, 1, 1);
    }

    public class Box : VisualElement { }

    public class TemplateContainer : BindableElement
    {
        public TemplateContainer() { }
        public TemplateContainer(string templateId) { this.templateId = templateId; }
        public string templateId { get; }
        public VisualTreeAsset templateSource { get; internal set; }
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        protected TValueType m_Value;

        protected BaseField(string label)
        {
            focusable = true;
            labelElement = new Label(label ?? string.Empty);
            if (label != null) hierarchy.Add(labelElement);
        }

        public Label labelElement { get; }
        public string label
        {
            get => labelElement.text;
            set
            {
                labelElement.text = value;
                if (value != null && labelElement.parent == null) hierarchy.Insert(0, labelElement);
            }
        }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) return;
                var old = m_Value;
                SetValueWithoutNotify(value);
                using var e = ChangeEvent<TValueType>.GetPooled(old, m_Value);
                e.target = this;
                SendEvent(e);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;

        public bool RegisterValueChangedCallback(EventCallback<ChangeEvent<TValueType>> callback)
        {
            RegisterCallback(callback);
            return true;
        }
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        protected TextInputBaseField(string label) : base(label) { }
        public int maxLength { get; set; } = -1;
        public virtual string text => value?.ToString() ?? string.Empty;
    }

    public class TextField : TextInputBaseField<string>
    {
        public TextField() : this(null) { }
        public TextField(string label) : base(label) { m_Value = string.Empty; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public override void SetValueWithoutNotify(string newValue) =>
            base.SetValueWithoutNotify(maxLength >= 0 && newValue?.Length > maxLength ? newValue.Substring(0, maxLength) : newValue);
    }

    public class IntegerField : TextInputBaseField<int>
    {
        public IntegerField() : this(null) { }
        public IntegerField(string label) : base(label) { }
    }

    public abstract class BaseBoolField : BaseField<bool>
    {
        protected BaseBoolField(string label) : base(label)
        {
            RegisterCallback<ClickEvent>(_ => { if (enabledInHierarchy) value = !value; });
            RegisterCallback<NavigationSubmitEvent>(_ => { if (enabledInHierarchy) value = !value; });
        }

        public string text { get; set; }
    }

    public class Toggle : BaseBoolField
    {
        public static readonly string ussClassName = "unity-toggle";
        public static readonly string inputUssClassName = ussClassName + "__input";
        public Toggle() : this(null) { }
        public Toggle(string label) : base(label)
        {
            AddToClassList(ussClassName);
            var input = new VisualElement();
            input.AddToClassList(inputUssClassName);
            hierarchy.Add(input);
        }
    }

    public enum SliderDirection { Horizontal, Vertical }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        protected BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction = SliderDirection.Horizontal) : base(label)
        {
            lowValue = start;
            highValue = end;
            this.direction = direction;
            dragContainer = new VisualElement { name = "unity-drag-container" };
            dragContainer.AddToClassList("unity-base-slider__input");
            dragContainer.hierarchy.Add(new VisualElement { name = "unity-tracker" });
            dragContainer.hierarchy.Add(new VisualElement { name = "unity-dragger" });
            hierarchy.Add(dragContainer);
        }

        protected VisualElement dragContainer { get; }

        /// <summary>
        /// Setting lowValue or highValue leaves the current value unclamped here, unlike Unity,
        /// which clamps the value into the new range.
        /// </summary>
        public TValueType lowValue { get; set; }
        public TValueType highValue { get; set; }
        public SliderDirection direction { get; set; }
        public bool inverted { get; set; }
        public float pageSize { get; set; }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            TValueType min = lowValue, max = highValue;
            if (min.CompareTo(max) > 0) (min, max) = (max, min);
            base.SetValueWithoutNotify(newValue.CompareTo(min) < 0 ? min : newValue.CompareTo(max) > 0 ? max : newValue);
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : this(null) { }
        public Slider(string label, float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal) : base(label, start, end, direction)
        {
            dragContainer.AddToClassList("unity-slider__input");
        }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal) : this(null, start, end, direction) { }
    }

    public class MinMaxSlider : BaseField<Vector2>
    {
        public MinMaxSlider() : this(null) { }
        public MinMaxSlider(string label, float minValue = 0, float maxValue = 10, float minLimit = float.MinValue, float maxLimit = float.MaxValue) : base(label)
        {
            lowLimit = minLimit;
            highLimit = maxLimit;
            m_Value = new Vector2(minValue, maxValue);
        }

        public float lowLimit { get; set; }
        public float highLimit { get; set; }
        public float range => Math.Abs(highLimit - lowLimit);
        public float minValue { get => value.x; set => this.value = new Vector2(value, this.value.y); }
        public float maxValue { get => value.y; set => this.value = new Vector2(this.value.x, value); }

        public override void SetValueWithoutNotify(Vector2 newValue)
        {
            var x = Mathf.Clamp(newValue.x, lowLimit, highLimit);
            var y = Mathf.Clamp(newValue.y, x, highLimit);
            base.SetValueWithoutNotify(new Vector2(x, y));
        }
    }

    public class ProgressBar : BindableElement, INotifyValueChanged<float>
    {
        private float m_Value;
        public float lowValue { get; set; }
        public float highValue { get; set; } = 100f;
        public string title { get; set; }

        public virtual float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                var old = m_Value;
                m_Value = value;
                using var e = ChangeEvent<float>.GetPooled(old, value);
                e.target = this;
                SendEvent(e);
            }
        }

        public void SetValueWithoutNotify(float newValue) => m_Value = newValue;
    }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }

    public class Scroller : VisualElement
    {
        /// <summary>
        /// value is kept apart from slider, so slider.value never follows it; in Unity the
        /// scroller's value is its slider's value.
        /// </summary>
        private float m_Value;
        public event Action<float> valueChanged;
        public Slider slider { get; } = new();
        public float lowValue { get => slider.lowValue; set => slider.lowValue = value; }
        public float highValue { get => slider.highValue; set => slider.highValue = value; }

        public float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue));
                if (v == m_Value) return;
                m_Value = v;
                valueChanged?.Invoke(v);
            }
        }

        public Scroller(SliderDirection direction = SliderDirection.Vertical)
        {
            AddToClassList("unity-scroller");
            AddToClassList(direction == SliderDirection.Horizontal ? "unity-scroller--horizontal" : "unity-scroller--vertical");
            hierarchy.Add(slider);
            slider.lowValue = 0;
            slider.highValue = 0;
        }
    }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement content = new() { name = "unity-content-container" };

        public ScrollView() : this(ScrollViewMode.Vertical) { }
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            contentViewport.hierarchy.Add(content);
            hierarchy.Add(contentViewport);
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
        }

        public ScrollViewMode mode { get; set; }
        public override VisualElement contentContainer => content;
        public VisualElement contentViewport { get; }
        public Scroller horizontalScroller { get; } = new(SliderDirection.Horizontal);
        public Scroller verticalScroller { get; } = new();
        public float mouseWheelScrollSize { get; set; } = 18f;

        // The scrollable range is the content's size beyond the viewport.
        public Vector2 scrollOffset
        {
            get => new(horizontalScroller.value, verticalScroller.value);
            set
            {
                horizontalScroller.highValue = Mathf.Max(0, content.layout.width - contentViewport.layout.width);
                verticalScroller.highValue = Mathf.Max(0, content.layout.height - contentViewport.layout.height);
                // Only the scroller values change here; the content is not moved, unlike Unity,
                // which offsets the content container by the scroll offset.
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }

        public void ScrollTo(VisualElement child)
        {
            if (!content.Contains(child)) throw new ArgumentException("Cannot scroll to a VisualElement that's not a child of the ScrollView content-container.");
            // The child's top-left corner becomes the offset (clamped to the range), unlike Unity,
            // which scrolls only as far as needed to bring the child into view.
            var p = child.ChangeCoordinatesTo(content, Vector2.zero);
            scrollOffset = new Vector2(mode == ScrollViewMode.Vertical ? scrollOffset.x : p.x, mode == ScrollViewMode.Horizontal ? scrollOffset.y : p.y);
        }
    }

    public struct ToggleButtonGroupState : IEquatable<ToggleButtonGroupState>
    {
        private ulong m_Data;

        public ToggleButtonGroupState(ulong optionsBitMask, int length)
        {
            if (length < 0 || length > 64) throw new ArgumentOutOfRangeException(nameof(length));
            this.length = length;
            m_Data = length == 64 ? optionsBitMask : optionsBitMask & ((1ul << length) - 1);
        }

        public int length { get; }

        public bool this[int index]
        {
            get
            {
                if (index < 0 || index >= length) throw new ArgumentOutOfRangeException(nameof(index));
                return (m_Data & (1ul << index)) != 0;
            }
            set
            {
                if (index < 0 || index >= length) throw new ArgumentOutOfRangeException(nameof(index));
                m_Data = value ? m_Data | (1ul << index) : m_Data & ~(1ul << index);
            }
        }

        public Span<int> GetActiveOptions(Span<int> activeOptionsIndices)
        {
            var n = 0;
            for (var i = 0; i < length; i++)
                if (this[i]) activeOptionsIndices[n++] = i;
            return activeOptionsIndices.Slice(0, n);
        }

        internal void ResetAllOptions() => m_Data = 0;
        public bool Equals(ToggleButtonGroupState other) => m_Data == other.m_Data && length == other.length;
        public override bool Equals(object obj) => obj is ToggleButtonGroupState s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Data, length);
        public static bool operator ==(ToggleButtonGroupState a, ToggleButtonGroupState b) => a.Equals(b);
        public static bool operator !=(ToggleButtonGroupState a, ToggleButtonGroupState b) => !a.Equals(b);
    }

    // A click on one of its buttons selects that option alone.
    public class ToggleButtonGroup : BaseField<ToggleButtonGroupState>
    {
        public ToggleButtonGroup() : this(null) { }
        public ToggleButtonGroup(string label) : base(label)
        {
            RegisterCallback<ClickEvent>(OnButtonClick);
        }

        private void OnButtonClick(ClickEvent evt)
        {
            var buttons = this.Query<Button>().ToList();
            var index = buttons.IndexOf(evt.target as Button);
            if (index < 0) return;
            var state = value.length == buttons.Count ? value : new ToggleButtonGroupState(0, buttons.Count);
            // Clicking the active option keeps it on here; Unity turns it off when the group
            // allows an empty selection.
            if (state[index]) return;
            state.ResetAllOptions();
            state[index] = true;
            value = state;
        }
    }
}
