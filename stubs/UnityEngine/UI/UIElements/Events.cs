// Stand-in for Unity's UI Toolkit events (EventBase, callbacks, ChangeEvent, pointer, mouse, focus, navigation, panel and transition events): sent by SendEvent, dispatched trickle-down, at target, bubble-up; a callback that throws is logged.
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

        // Whether a callback for the event type is registered (the player's pointer asks it of what it can click).
        internal bool HasCallback(Type eventType) => callbacks.Exists(c => c.type == eventType);

        public void SendEvent(EventBase e)
        {
            e.target ??= this;
            if (this is VisualElement ve) ve.Dispatch(e);
            else Invoke(e, PropagationPhase.AtTarget);
        }

        // Runs the callbacks that match the phase.
        internal void Invoke(EventBase evt, PropagationPhase phase)
        {
            evt.currentTarget = this;
            evt.propagationPhase = phase;
            foreach (var c in callbacks.ToArray())
            {
                if (!c.type.IsInstanceOfType(evt)) continue;
                var wanted = phase == PropagationPhase.AtTarget || (c.phase == TrickleDown.TrickleDown) == (phase == PropagationPhase.TrickleDown);
                // A callback that throws is logged and the dispatch goes on, as in the engine.
                if (wanted) try { c.call(evt); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public abstract class EventBase : IDisposable
    {
        protected EventBase() { timestamp = Scheduler.Now; }

        public long timestamp { get; protected set; }
        public bool bubbles { get; protected set; } = true;
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where disposing an event obtained from
        /// GetPooled releases it back to its pool for reuse.
        /// </summary>
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Always builds a fresh event with new(), unlike Unity, which takes the event from a
        /// per-type pool; because no instance is ever reused here, an event kept past its dispatch
        /// keeps its values, where in Unity it may be reset and handed out again.
        /// </summary>
        public static T GetPooled() => new();
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new() { previousValue = previousValue, newValue = newValue };
    }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public GeometryChangedEvent() { bubbles = false; }
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }
        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect) => new() { oldRect = oldRect, newRect = newRect };
    }

    public class AttachToPanelEvent : EventBase<AttachToPanelEvent> { public AttachToPanelEvent() { bubbles = false; } }
    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent> { public DetachFromPanelEvent() { bubbles = false; } }

    public class FocusEvent : EventBase<FocusEvent> { public FocusEvent() { bubbles = false; } }
    public class BlurEvent : EventBase<BlurEvent> { public BlurEvent() { bubbles = false; } }
    public class FocusInEvent : EventBase<FocusInEvent> { }
    public class FocusOutEvent : EventBase<FocusOutEvent> { }

    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { }

    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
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

    // Positions are in panel space; local ones are relative to the element handling the event.
    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        public Vector3 position { get; protected set; }
        public Vector3 localPosition => (currentTarget ?? target) is VisualElement ve ? ve.WorldToLocal(position) : position;
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }

        public static T GetPooled(Vector3 position, int button = 0, int pressedButtons = 0)
        {
            var e = GetPooled();
            e.position = position;
            e.button = button;
            e.pressedButtons = pressedButtons;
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
    public class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent> { }

    public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new()
    {
        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition => (currentTarget ?? target) is VisualElement ve ? ve.WorldToLocal(mousePosition) : mousePosition;
        public Vector2 mouseDelta { get; protected set; }
        public int button { get; protected set; }

        public static T GetPooled(Vector2 mousePosition, int button = 0, Vector2 mouseDelta = default)
        {
            var e = GetPooled();
            e.mousePosition = mousePosition;
            e.button = button;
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
    }

    public class TransitionRunEvent : TransitionEventBase<TransitionRunEvent> { }
    public class TransitionStartEvent : TransitionEventBase<TransitionStartEvent> { }
    public class TransitionEndEvent : TransitionEventBase<TransitionEndEvent> { }
    public class TransitionCancelEvent : TransitionEventBase<TransitionCancelEvent> { }
}
