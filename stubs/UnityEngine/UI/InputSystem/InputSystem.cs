// Stand-in for Unity's Input System (UnityEngine.InputSystem: devices (pointer, mouse, touchscreen, keyboard) and controls, actions, maps, assets, processors, InputSystemUIInputModule): devices hold state set through InputState.Change, and enabled actions bound to a control follow it; nothing reads real hardware.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => $"/{device?.name}/{name}";
        public abstract object ReadValueAsObject();
        internal int changedFrame = -1;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue value;
        public TValue ReadValue() => value;
        public override object ReadValueAsObject() => value;

        internal virtual void Set(TValue newValue)
        {
            value = newValue;
            changedFrame = Time.frameCount;
            if (device is { enabled: true }) InputSystem.OnControlChanged(this);
        }
    }

    public abstract class InputDevice
    {
        private readonly List<InputControl> controls = new();
        public string name { get; protected set; }
        public bool enabled { get; internal set; } = true;
        public bool added { get; internal set; }
        /// <summary>
        /// A name with no matching control gives null in this stub, unlike the Input System, which
        /// throws KeyNotFoundException.
        /// </summary>
        public InputControl this[string path] => controls.FirstOrDefault(c => string.Equals(c.name, path, StringComparison.OrdinalIgnoreCase));

        protected T Add<T>(string controlName) where T : InputControl, new()
        {
            var c = new T { name = controlName, device = this };
            controls.Add(c);
            return c;
        }

        public virtual void MakeCurrent() { }
    }

    public class Pointer : InputDevice
    {
        public Pointer() { name = GetType().Name; position = Add<Vector2Control>("position"); delta = Add<Vector2Control>("delta"); press = Add<ButtonControl>("press"); }
        public static Pointer current { get; internal set; }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }
        public override void MakeCurrent() => current = this;
    }

    public class Mouse : Pointer
    {
        public Mouse() { leftButton = Add<ButtonControl>("leftButton"); rightButton = Add<ButtonControl>("rightButton"); scroll = Add<Vector2Control>("scroll"); }
        public static new Mouse current { get; internal set; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public Vector2Control scroll { get; }
        public override void MakeCurrent() { base.MakeCurrent(); current = this; }
    }

    public class Touchscreen : Pointer
    {
        public static new Touchscreen current { get; internal set; }
        public override void MakeCurrent() { base.MakeCurrent(); current = this; }
    }

    public class Keyboard : InputDevice
    {
        // Its keys by control name: enter, escape, tab, space, backspace, upArrow/downArrow/leftArrow/rightArrow, a-z, f1-f12.
        public Keyboard()
        {
            name = "Keyboard";
            // Unlike the Input System's keyboard, this one has no digit, modifier, punctuation or
            // numpad keys, so a binding to one of those resolves to nothing.
            foreach (var key in new[] { "enter", "escape", "tab", "space", "backspace", "upArrow", "downArrow", "leftArrow", "rightArrow" }
                         .Concat(Enumerable.Range('a', 26).Select(c => ((char)c).ToString())).Concat(Enumerable.Range(1, 12).Select(n => "f" + n)))
                Add<ButtonControl>(key);
        }

        public static Keyboard current { get; internal set; }
        public override void MakeCurrent() => current = this;
    }

    public abstract class InputProcessor
    {
        public abstract object ProcessAsObject(object value, InputControl control);
    }

    public abstract class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
        public override object ProcessAsObject(object value, InputControl control) => Process((TValue)value, control);
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> devices = new();
        /// <summary>
        /// Starts empty and holds only processors added through RegisterProcessor, unlike the Input
        /// System, which registers built-in ones such as invert, scale and normalize.
        /// </summary>
        private static readonly Dictionary<string, Type> processors = new(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<InputAction> enabledActions = new();

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var d = new TDevice { added = true };
            devices.Add(d);
            d.MakeCurrent();
            return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            devices.Remove(device);
            device.added = false;
            if (Pointer.current == device) Pointer.current = devices.OfType<Pointer>().LastOrDefault();
            if (Mouse.current == device) Mouse.current = devices.OfType<Mouse>().LastOrDefault();
            if (Touchscreen.current == device) Touchscreen.current = devices.OfType<Touchscreen>().LastOrDefault();
        }

        /// <summary>
        /// keepSendingEvents is ignored here; in the Input System it lets the disabled device keep
        /// sending events.
        /// </summary>
        public static void DisableDevice(InputDevice device, bool keepSendingEvents = false) => device.enabled = false;

        // Registered under the type name less a trailing "Processor", as bindings name it.
        public static void RegisterProcessor<T>(string name = null) where T : InputProcessor, new()
        {
            name ??= typeof(T).Name.EndsWith("Processor") ? typeof(T).Name[..^"Processor".Length] : typeof(T).Name;
            processors[name] = typeof(T);
        }

        internal static InputProcessor CreateProcessor(string name) =>
            processors.TryGetValue(name.Trim(), out var t) ? (InputProcessor)Activator.CreateInstance(t) : null;

        internal static void OnControlChanged(InputControl control)
        {
            foreach (var a in enabledActions.ToArray())
                if (a.controls.Contains(control)) a.OnControlChanged(control);
        }

        // "<Pointer>/position" style paths: a device layout (type, base types included) and a control name.
        internal static IEnumerable<InputControl> Resolve(string path)
        {
            // Only the "<Layout>/control" form resolves, and the control part must be a single
            // control name; device names, usages, wildcards and nested control paths, which the
            // Input System accepts, give nothing here.
            if (string.IsNullOrEmpty(path) || !path.StartsWith("<")) yield break;
            var end = path.IndexOf('>');
            var layout = path.Substring(1, end - 1);
            var control = path.Substring(end + 2);
            foreach (var d in devices)
            {
                for (var t = d.GetType(); t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t.Name != layout) continue;
                    if (d[control] is { } c) yield return c;
                    break;
                }
            }
        }
    }

    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction : IDisposable
    {
        private readonly List<string> bindings = new();
        private readonly List<InputProcessor> processorList = new();
        private object value;
        private int pressedFrame = -1, releasedFrame = -1, performedFrame = -1;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null,
            string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            // interactions and expectedControlType are ignored in this stub; the Input System
            // applies the named interactions to the binding.
            if (binding != null) bindings.Add(binding);
            if (processors != null)
                foreach (var p in processors.Split(',', StringSplitOptions.RemoveEmptyEntries))
                    if (InputSystem.CreateProcessor(p) is { } proc) processorList.Add(proc);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;
        internal List<InputControl> controls { get; } = new();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // A "2DVector" composite: its Up, Down, Left and Right parts give the vector of the parts pressed.
        private readonly List<(string part, string path)> parts = new();
        private readonly Dictionary<InputControl, string> partControls = new();

        /// <summary>
        /// The composite name is ignored, and the parts are always combined as a 2DVector.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite) => new(this);

        public readonly struct CompositeSyntax
        {
            private readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }
            public CompositeSyntax With(string name, string binding)
            {
                action.parts.Add((name, binding));
                return this;
            }
        }

        private float Part(string part) => partControls.Where(p => string.Equals(p.Value, part, StringComparison.OrdinalIgnoreCase)).Sum(p => (float)p.Key.ReadValueAsObject());

        public void Enable()
        {
            if (enabled) return;
            controls.Clear();
            // Bindings are resolved only here, so a device added after Enable is not picked up
            // until the action is disabled and enabled again; the Input System re-resolves
            // bindings when devices change.
            controls.AddRange(bindings.SelectMany(InputSystem.Resolve));
            partControls.Clear();
            foreach (var (part, path) in parts)
                foreach (var c in InputSystem.Resolve(path)) { controls.Add(c); partControls[c] = part; }
            phase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase is InputActionPhase.Started or InputActionPhase.Performed) Raise(InputActionPhase.Canceled, canceled);
            InputSystem.enabledActions.Remove(this);
            phase = InputActionPhase.Disabled;
            value = null;
        }

        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        public object ReadValueAsObject() => value;
        public bool IsPressed() => Magnitude(value) >= 0.5f;
        public bool IsInProgress() => phase is InputActionPhase.Started or InputActionPhase.Performed;
        public bool triggered => performedFrame == Time.frameCount;
        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;

        private static float Magnitude(object v) => v switch { float f => Math.Abs(f), Vector2 v2 => v2.magnitude, _ => 0 };

        // Button: press starts and performs, release cancels. Value: leaving default starts, each change performs, returning cancels.
        internal void OnControlChanged(InputControl control)
        {
            // The parts are combined without normalizing, so Up and Right together give (1, 1),
            // while the Input System's 2DVector normalizes by default and gives about (0.71,
            // 0.71).
            var v = partControls.ContainsKey(control) ? (object)new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down")) : control.ReadValueAsObject();
            foreach (var p in processorList) v = p.ProcessAsObject(v, control);
            var wasPressed = IsPressed();
            value = v;
            var actuated = Magnitude(v) > (type == InputActionType.Button ? 0.5f : 0f);
            if (IsPressed() && !wasPressed) pressedFrame = Time.frameCount;
            if (!IsPressed() && wasPressed) releasedFrame = Time.frameCount;
            if (type == InputActionType.PassThrough) { Raise(InputActionPhase.Performed, performed); phase = InputActionPhase.Waiting; return; }
            if (actuated)
            {
                if (phase == InputActionPhase.Waiting) Raise(InputActionPhase.Started, started);
                if (type != InputActionType.Button || phase != InputActionPhase.Performed) Raise(InputActionPhase.Performed, performed);
            }
            else if (phase is InputActionPhase.Started or InputActionPhase.Performed)
            {
                Raise(InputActionPhase.Canceled, canceled);
                phase = InputActionPhase.Waiting;
            }
        }

        private void Raise(InputActionPhase newPhase, Action<CallbackContext> handlers)
        {
            phase = newPhase;
            if (newPhase == InputActionPhase.Performed) performedFrame = Time.frameCount;
            // As Unity's, an exception in a callback is logged and the other callbacks still run.
            foreach (var h in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
                try { ((Action<CallbackContext>)h)(new CallbackContext(this, newPhase)); } catch (Exception e) { Debug.LogException(e); }
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; this.phase = phase; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => action != null ? action.ReadValue<TValue>() : default;
        }
    }

    public class InputActionMap : IDisposable
    {
        private readonly List<InputAction> m_Actions = new();

        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        public bool enabled => m_Actions.Any(a => a.enabled);

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null,
            string expectedControlLayout = null)
        {
            var a = new InputAction(name, type, binding, interactions, processors, expectedControlLayout);
            m_Actions.Add(a);
            return a;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public void Dispose() => Disable();
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new();
        public bool enabled => maps.Any(m => m.enabled);

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name);
            maps.Add(m);
            return m;
        }

        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public bool isPressed => ReadValue() >= 0.5f;
        public bool wasPressedThisFrame => changedFrame == Time.frameCount && isPressed && !wasPressed;
        private bool wasPressed;

        internal override void Set(float newValue)
        {
            wasPressed = changedFrame == Time.frameCount ? wasPressed : isPressed;
            base.Set(newValue);
        }
    }

    public class Vector2Control : InputControl<Vector2> { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        // Sets a control's state, as a state event from the device would.
        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct => control.Set(value);
    }
}

namespace UnityEngine.InputSystem.UI
{
    using UnityEngine.EventSystems;

    // The default UI actions: Enter submits to the event system's selected object, the arrow keys move the selection from it.
    public class InputSystemUIInputModule : BaseInputModule
    {
        /// <summary>
        /// Only Submit and Move exist here, so pointer clicks, scrolling and Cancel do not reach
        /// the UI through this module, unlike the Input System's module, which also handles them.
        /// </summary>
        private readonly InputAction submit = new("Submit", InputActionType.Button, "<Keyboard>/enter");
        private readonly InputAction move = new("Move", InputActionType.Value);

        public InputSystemUIInputModule()
        {
            move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            submit.performed += _ => Send(new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
            // Move is sent once each time the action performs, with no repeat while a key is held,
            // unlike the Input System's module, which repeats it after moveRepeatDelay.
            move.performed += c =>
            {
                var v = c.ReadValue<Vector2>();
                var dir = Mathf.Abs(v.x) > Mathf.Abs(v.y) ? v.x > 0 ? MoveDirection.Right : MoveDirection.Left : v.y > 0 ? MoveDirection.Up : MoveDirection.Down;
                Send(new AxisEventData(eventSystem) { moveVector = v, moveDir = dir }, ExecuteEvents.moveHandler);
            };
        }

        private void Send<T>(BaseEventData data, ExecuteEvents.EventFunction<T> function) where T : IEventSystemHandler
        {
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, function);
        }

        protected override void OnEnable() { submit.Enable(); move.Enable(); }
        protected override void OnDisable() { submit.Disable(); move.Disable(); }
    }
}
