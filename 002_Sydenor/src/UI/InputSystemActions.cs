/*
 * Builds the input action asset in code when constructed: one asset holding a UI map and a Debug
 * map, each wrapped in a class that exposes its actions as properties. Callers can enable or
 * disable everything through the asset, or one map at a time through the wrapper's own Enable and
 * Disable. Dispose destroys the asset, and the actions must not be used after that.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sydenor.UI
{
    /// <summary>
    /// The app's input actions (the class the engine's editor generates from the input actions
    /// asset): a UI map and a Debug map with the actions InputController subscribes to. Bindings
    /// are given only where the action's name tells its control; the others are left unbound.
    /// </summary>
    public class InputSystemActions : IDisposable
    {
        public InputActionAsset asset { get; }
        public UIActions UI { get; }
        public DebugActions Debug { get; }

        public InputSystemActions()
        {
            // The asset is a ScriptableObject created at run time. It is not stored with the
            // project and is freed only when Dispose destroys it.
            asset = ScriptableObject.CreateInstance<InputActionAsset>();
            UI = new UIActions(asset.AddActionMap("UI"));
            Debug = new DebugActions(asset.AddActionMap("Debug"));
        }

        /// <summary>
        /// Enabling or disabling the asset affects every map in it.
        /// </summary>
        public void Enable() => asset.Enable();
        public void Disable() => asset.Disable();

        public void Dispose() => UnityEngine.Object.Destroy(asset);

        public class UIActions
        {
            private readonly InputActionMap map;

            public UIActions(InputActionMap map)
            {
                this.map = map;
                // Navigate is a Value action, so it reports the current stick vector. The action
                // is given the FilterLowValues processor.
                Navigate = map.AddAction("Navigate", InputActionType.Value, "<Gamepad>/leftStick", processors: "FilterLowValues");
                // A 2D vector composite adds the arrow keys to the same action, so the keyboard
                // and the stick both drive Navigate as one Vector2.
                Navigate.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                    .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
                Submit = map.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter");
                Cancel = map.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
                Tab = map.AddAction("Tab", InputActionType.Button, "<Keyboard>/tab");
                // The generic pointer press binds any pointer device, such as a mouse, pen or
                // touchscreen, to one action.
                Click = map.AddAction("Click", InputActionType.Button, "<Pointer>/press");
                // Actions created with no binding, like this one, trigger only once a binding is
                // added to them.
                Play = map.AddAction("Play", InputActionType.Button);
                // PassThrough actions report every change from any bound control without the usual
                // disambiguation.
                ScrollWheel = map.AddAction("ScrollWheel", InputActionType.PassThrough, "<Mouse>/scroll");
                KeyC = map.AddAction("KeyC", InputActionType.Button, "<Keyboard>/c");
                KeyL = map.AddAction("KeyL", InputActionType.Button, "<Keyboard>/l");
                KeyN = map.AddAction("KeyN", InputActionType.Button, "<Keyboard>/n");
                KeyE = map.AddAction("KeyE", InputActionType.Button, "<Keyboard>/e");
                NavigationTrigger = map.AddAction("NavigationTrigger", InputActionType.Button);
                Point = map.AddAction("Point", InputActionType.PassThrough, "<Pointer>/position");
                ToggleDebugBar = map.AddAction("ToggleDebugBar", InputActionType.Button, "<Keyboard>/f3");
                Increase = map.AddAction("Increase", InputActionType.Button);
                Decrease = map.AddAction("Decrease", InputActionType.Button);
                Screenshot = map.AddAction("Screenshot", InputActionType.Button);
                Kudos = map.AddAction("Kudos", InputActionType.Button);
            }

            public InputAction Navigate { get; }
            public InputAction Submit { get; }
            public InputAction Cancel { get; }
            public InputAction Tab { get; }
            public InputAction Click { get; }
            public InputAction Play { get; }
            public InputAction ScrollWheel { get; }
            public InputAction KeyC { get; }
            public InputAction KeyL { get; }
            public InputAction KeyN { get; }
            public InputAction KeyE { get; }
            public InputAction NavigationTrigger { get; }
            public InputAction Point { get; }
            public InputAction ToggleDebugBar { get; }
            public InputAction Increase { get; }
            public InputAction Decrease { get; }
            public InputAction Screenshot { get; }
            public InputAction Kudos { get; }

            /// <summary>
            /// Switches only this map, leaving the Debug map's state unchanged.
            /// </summary>
            public void Enable() => map.Enable();
            public void Disable() => map.Disable();
        }

        public class DebugActions
        {
            private readonly InputActionMap map;

            public DebugActions(InputActionMap map)
            {
                this.map = map;
                // Every debug action is created without a binding.
                SimulatorToggle = map.AddAction("SimulatorToggle", InputActionType.Button);
                SimulatorDecreasePowerSmallStep = map.AddAction("SimulatorDecreasePowerSmallStep", InputActionType.Button);
                SimulatorIncreasePowerSmallStep = map.AddAction("SimulatorIncreasePowerSmallStep", InputActionType.Button);
                SimulatorDecreasePowerBigStep = map.AddAction("SimulatorDecreasePowerBigStep", InputActionType.Button);
                SimulatorIncreasePowerBigStep = map.AddAction("SimulatorIncreasePowerBigStep", InputActionType.Button);
                ToggleDebugBarWithNavigation = map.AddAction("ToggleDebugBarWithNavigation", InputActionType.Button);
            }

            public InputAction SimulatorToggle { get; }
            public InputAction SimulatorDecreasePowerSmallStep { get; }
            public InputAction SimulatorIncreasePowerSmallStep { get; }
            public InputAction SimulatorDecreasePowerBigStep { get; }
            public InputAction SimulatorIncreasePowerBigStep { get; }
            public InputAction ToggleDebugBarWithNavigation { get; }

            public void Enable() => map.Enable();
            public void Disable() => map.Disable();
        }
    }
}
