// Stand-in for Unity's UI Toolkit events (EventBase, callbacks, ChangeEvent, pointer, mouse, focus, navigation, panel and transition events): sent by SendEvent, dispatched trickle-down, at target, bubble-up.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public enum PropagationPhase { None, TrickleDown, AtTarget, DefaultActionAtTarget, BubbleUp, DefaultAction }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        private readonly List<(Type type, Delegate original, Action<EventBase> call, TrickleDown phase)> callbacks = new();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callbacks.Exists(c => c.type == typeof(TEventType) && Equals(c.original, callback) && c.phase == useTrickleDown)) return;
            callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e), useTrickleDown));
        }

        public void RegisterCallbackOnce<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            EventCallback<TEventType> once = null;
            once = e =>
            {
                UnregisterCallback(once, useTrickleDown);
                callback(e);
            };
            RegisterCallback(once, useTrickleDown);
        }

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            callbacks.RemoveAll(c => c.type == typeof(TEventType) && Equals(c.original, callback) && c.phase == useTrickleDown);
            callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e, userArgs), useTrickleDown));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new() =>
            callbacks.RemoveAll(c => c.type == typeof(TEventType) && Equals(c.original, callback) && c.phase == useTrickleDown);

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new() =>
            callbacks.RemoveAll(c => c.type == typeof(TEventType) && Equals(c.original, callback) && c.phase == useTrickleDown);

        public bool HasTrickleDownHandlers() => callbacks.Exists(c => c.phase == TrickleDown.TrickleDown);
        public bool HasBubbleUpHandlers() => callbacks.Exists(c => c.phase == TrickleDown.NoTrickleDown);

        public void SendEvent(EventBase e)
        {
            e.target ??= this;
            if (this is VisualElement ve) ve.Dispatch(e);
            else Invoke(e, PropagationPhase.AtTarget);
        }

        // Runs the callbacks that match the phase, then the element's own default handling at the target.
        internal void Invoke(EventBase evt, PropagationPhase phase)
        {
            evt.currentTarget = this;
            evt.propagationPhase = phase;
            foreach (var c in callbacks.ToArray())
            {
                if (evt.isImmediatePropagationStopped) break;
                if (!c.type.IsInstanceOfType(evt)) continue;
                var wanted = phase == PropagationPhase.AtTarget || (c.phase == TrickleDown.TrickleDown) == (phase == PropagationPhase.TrickleDown);
                if (wanted) c.call(evt);
            }
            if (phase == PropagationPhase.AtTarget && !evt.isDefaultPrevented) HandleEvent(evt);
        }

        public virtual void HandleEvent(EventBase evt) { }
    }

    public abstract class EventBase : IDisposable
    {
        private static long nextId;
        protected EventBase() { timestamp = Scheduler.Now; }

        public virtual long eventTypeId => -1;
        public long timestamp { get; protected set; }
        public bool bubbles { get; protected set; } = true;
        public bool tricklesDown { get; protected set; } = true;
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        public void PreventDefault() => isDefaultPrevented = true;
        protected static long RegisterEventType() => ++nextId;
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        private static readonly long typeId = RegisterEventType();
        public static long TypeId() => typeId;
        public override long eventTypeId => typeId;
        public static T GetPooled() => new();
    }

    public interface IChangeEvent { }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>, IChangeEvent
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new() { previousValue = previousValue, newValue = newValue };
    }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public GeometryChangedEvent() { bubbles = false; tricklesDown = false; }
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }
        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect) => new() { oldRect = oldRect, newRect = newRect };
    }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        protected PanelChangedEventBase() { bubbles = false; tricklesDown = false; }
        public IPanel originPanel { get; private set; }
        public IPanel destinationPanel { get; private set; }
        public static T GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            var e = GetPooled();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent>
    {
        internal static AttachToPanelEvent GetPooled(IPanel panel) => GetPooled(null, panel);
    }

    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent>
    {
        internal static DetachFromPanelEvent GetPooled(IPanel panel) => GetPooled(panel, null);
    }

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; private set; }
        public static T GetPooled(IEventHandler target, Focusable relatedTarget)
        {
            var e = GetPooled();
            e.target = target;
            e.relatedTarget = relatedTarget;
            return e;
        }
    }

    public class FocusEvent : FocusEventBase<FocusEvent> { public FocusEvent() { bubbles = false; } }
    public class BlurEvent : FocusEventBase<BlurEvent> { public BlurEvent() { bubbles = false; } }
    public class FocusInEvent : FocusEventBase<FocusInEvent> { }
    public class FocusOutEvent : FocusEventBase<FocusOutEvent> { }

    public enum NavigationDeviceType { Unknown, Keyboard, NonKeyboard }

    public abstract class NavigationEventBase<T> : EventBase<T> where T : NavigationEventBase<T>, new()
    {
        public NavigationDeviceType deviceType { get; protected set; }
    }

    public class NavigationSubmitEvent : NavigationEventBase<NavigationSubmitEvent> { }
    public class NavigationCancelEvent : NavigationEventBase<NavigationCancelEvent> { }

    public class NavigationMoveEvent : NavigationEventBase<NavigationMoveEvent>
    {
        public enum Direction { None, Left, Up, Right, Down, Next, Previous }
        public Direction direction { get; private set; }
        public Vector2 move { get; private set; }

        public static NavigationMoveEvent GetPooled(Vector2 moveVector)
        {
            var e = GetPooled();
            e.move = moveVector;
            e.direction = Mathf.Abs(moveVector.x) > Mathf.Abs(moveVector.y)
                ? moveVector.x > 0 ? Direction.Right : Direction.Left
                : moveVector.y > 0 ? Direction.Up : moveVector.y < 0 ? Direction.Down : Direction.None;
            return e;
        }

        public static NavigationMoveEvent GetPooled(Direction direction)
        {
            var e = GetPooled();
            e.direction = direction;
            e.move = direction switch
            {
                Direction.Left => Vector2.left,
                Direction.Right => Vector2.right,
                Direction.Up => Vector2.up,
                Direction.Down => Vector2.down,
                _ => Vector2.zero,
            };
            return e;
        }
    }

    public interface IPointerEvent
    {
        int pointerId { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
        int button { get; }
        int pressedButtons { get; }
        int clickCount { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; protected set; }
        public string pointerType { get; protected set; } = "mouse";
        public bool isPrimary { get; protected set; } = true;
        public Vector3 position { get; protected set; }
        public Vector3 localPosition
        {
            get
            {
                var ve = (currentTarget ?? target) as VisualElement;
                return ve == null ? position : (Vector3)ve.WorldToLocal(position);
            }
        }
        public Vector3 deltaPosition { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public int clickCount { get; protected set; }

        public static T GetPooled(Vector3 position, int button = 0, int clickCount = 1, Vector3 deltaPosition = default)
        {
            var e = GetPooled();
            e.position = position;
            e.button = button;
            e.clickCount = clickCount;
            e.deltaPosition = deltaPosition;
            return e;
        }
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class PointerCancelEvent : PointerEventBase<PointerCancelEvent> { }
    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { public PointerEnterEvent() { bubbles = false; } }
    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { public PointerLeaveEvent() { bubbles = false; } }
    public class ClickEvent : PointerEventBase<ClickEvent> { }

    public class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent>
    {
        public int pointerId { get; private set; }
    }

    public interface IMouseEvent
    {
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        Vector2 mouseDelta { get; }
        int button { get; }
        int clickCount { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition
        {
            get
            {
                var ve = (currentTarget ?? target) as VisualElement;
                return ve == null ? mousePosition : ve.WorldToLocal(mousePosition);
            }
        }
        public Vector2 mouseDelta { get; protected set; }
        public int button { get; protected set; }
        public int clickCount { get; protected set; }

        public static T GetPooled(Vector2 mousePosition, int button = 0, int clickCount = 1, Vector2 mouseDelta = default)
        {
            var e = GetPooled();
            e.mousePosition = mousePosition;
            e.button = button;
            e.clickCount = clickCount;
            e.mouseDelta = mouseDelta;
            return e;
        }
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent> { public MouseEnterEvent() { bubbles = false; } }
    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent> { public MouseLeaveEvent() { bubbles = false; } }

    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; private set; }
        public static WheelEvent GetPooled(Vector3 delta, Vector2 mousePosition)
        {
            var e = GetPooled(mousePosition);
            e.delta = delta;
            return e;
        }
    }

    public class StylePropertyNameCollection : List<StylePropertyName>
    {
        public StylePropertyNameCollection() { }
        public StylePropertyNameCollection(IEnumerable<StylePropertyName> names) : base(names) { }
    }

    public abstract class TransitionEventBase<T> : EventBase<T> where T : TransitionEventBase<T>, new()
    {
        public StylePropertyNameCollection stylePropertyNames { get; } = new();
        public double elapsedTime { get; protected set; }

        public static T GetPooled(StylePropertyName stylePropertyName, double elapsedTime)
        {
            var e = GetPooled();
            e.stylePropertyNames.Add(stylePropertyName);
            e.elapsedTime = elapsedTime;
            return e;
        }

        public bool AffectsProperty(StylePropertyName stylePropertyName) => stylePropertyNames.Contains(stylePropertyName);
    }

    public class TransitionRunEvent : TransitionEventBase<TransitionRunEvent> { }
    public class TransitionStartEvent : TransitionEventBase<TransitionStartEvent> { }
    public class TransitionEndEvent : TransitionEventBase<TransitionEndEvent> { }
    public class TransitionCancelEvent : TransitionEventBase<TransitionCancelEvent> { }
}
