/*
 * Turns input from the Unity Input System action maps, and from remote-control messages, into
 * public Action callbacks that other UI code assigns. Awake creates and enables the generated
 * action asset, builds the default remote binding table and, on tvOS, turns off the touchscreen.
 * OnEnable builds one wrapper delegate per input and attaches it to the UI or Debug map. It also
 * fills uiActionPairs so remote commands reuse the same wrappers. OnDisable detaches those stored
 * delegates and empties the table. Remote navigate and select work on the EventSystem's selected
 * object first, then raise the NavigationTrigger or Submit callbacks.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Device.RemoteControl;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Sydenor.UI
{
    /// <summary>
    /// Component that exposes the latest awakened instance through Instance and receives
    /// remote-control messages through the event aggregator.
    /// </summary>
    public class InputController : MonoBehaviour,
        IHandle<RemoteControlCommandReceivedMessage>
    {
        /// <summary>
        /// Created in Awake, so it is null before then; SubmitIsPressed, OnEnable and OnDisable
        /// dereference it without a check.
        /// </summary>
        public InputSystemActions InputActions { get; private set; }
        /// <summary>
        /// Each callback may stay null, since every call uses ?.Invoke. Left, Right, Up and Down
        /// fire only from the Navigate action through OnNavigatePerformed, never from remote
        /// navigation.
        /// </summary>
        public Action Left { get; set; }
        public Action Right { get; set; }
        public Action Up { get; set; }
        public Action Down { get; set; }
        /// <summary>
        /// Fired by the Submit input action and also after a remote Select whenever an object was
        /// selected.
        /// </summary>
        public Action Submit { get; set; }
        public Action Cancel { get; set; }
        public Action Tab { get; set; }
        public Action Click { get; set; }
        public Action Play { get; set; }
        public Action Scroll { get; set; }
        public Action KeyC { get; set; }
        public Action KeyL { get; set; }
        public Action KeyN { get; set; }
        public Action KeyE { get; set; }
        /// <summary>
        /// Fired by its own input action and also after every remote navigate event that found a
        /// selected object.
        /// </summary>
        public Action NavigationTrigger { get; set; }
        public Action PointMove { get; set; }
        /// <summary>
        /// Reached through the onF3Key wrapper bound to the UI map's ToggleDebugBar action.
        /// </summary>
        public Action ToggleDebugBar { get; set; }
        public Action ToggleDebugBarWithNavigation { get; set; }
        /// <summary>
        /// The Simulator callbacks and ToggleDebugBarWithNavigation are bound to the Debug action
        /// map, not the UI map.
        /// </summary>
        public Action SimulatorToggle { get; set; }
        public Action SimulatorDecreaseSmallStep { get; set; }
        public Action SimulatorIncreaseSmallStep { get; set; }
        public Action SimulatorDecreaseBigStep { get; set; }
        public Action SimulatorIncreaseBigStep { get; set; }
        public Action Increase { get; set; }
        public Action Decrease { get; set; }
        public Action Screenshot { get; set; }
        public Action Kudos { get; set; }

        public Action UpdateConfig { get; set; }

        protected static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Remote UI action to the same wrapper delegate used for the matching input action. It is
        /// filled in OnEnable and cleared in OnDisable, so remote commands only dispatch while the
        /// component is enabled.
        /// </summary>
        private readonly Dictionary<RemoteControlUiAction, Action<InputAction.CallbackContext>> uiActionPairs = new();

        /// <summary>
        /// Overwritten by each Awake, so with several instances the last one to wake wins.
        /// </summary>
        public static InputController Instance { get; private set; }

        /// <summary>
        /// Per remote type, maps a received command to a UI action. Only the Generic entry is ever
        /// built, and OnRemoteControlEvent falls back to it.
        /// </summary>
        private Dictionary<RemoteControlType, Dictionary<RemoteControlCommandType, RemoteControlUiAction>> defaultControlBindings;

        /// <summary>
        /// Resolved in Awake; OnEnable and OnDisable use ?. so a null result only skips message
        /// subscription.
        /// </summary>
        private IEventAggregator messenger;

        /// <summary>
        /// The wrappers are kept in fields so OnDisable can remove the very same delegate
        /// instances. A new lambda there would not match, and the handler would stay attached.
        /// </summary>
        private Action<InputAction.CallbackContext> onSubmit;
        private Action<InputAction.CallbackContext> onCancel;
        private Action<InputAction.CallbackContext> onTab;
        private Action<InputAction.CallbackContext> onClick;
        private Action<InputAction.CallbackContext> onPlay;
        private Action<InputAction.CallbackContext> onScroll;
        private Action<InputAction.CallbackContext> onKeyC;
        private Action<InputAction.CallbackContext> onKeyL;
        private Action<InputAction.CallbackContext> onKeyN;
        private Action<InputAction.CallbackContext> onKeyE;
        private Action<InputAction.CallbackContext> onUp;
        private Action<InputAction.CallbackContext> onDown;
        private Action<InputAction.CallbackContext> onLeft;
        private Action<InputAction.CallbackContext> onRight;
        private Action<InputAction.CallbackContext> onSelect;
        private Action<InputAction.CallbackContext> onNavigationTrigger;
        private Action<InputAction.CallbackContext> onPointChange;
        private Action<InputAction.CallbackContext> onNavigatePerformed;
        private Action<InputAction.CallbackContext> onMouseMovePerformed;
        private Action<InputAction.CallbackContext> onF3Key;
        private Action<InputAction.CallbackContext> onToggleDebugBarWithNavigation;
        private Action<InputAction.CallbackContext> onSimulatorToggle;
        private Action<InputAction.CallbackContext> onSimulatorDecreaseSmallStep;
        private Action<InputAction.CallbackContext> onSimulatorIncreaseSmallStep;
        private Action<InputAction.CallbackContext> onSimulatorDecreaseBigStep;
        private Action<InputAction.CallbackContext> onSimulatorIncreaseBigStep;
        private Action<InputAction.CallbackContext> onIncrease;
        private Action<InputAction.CallbackContext> onDecrease;
        private Action<InputAction.CallbackContext> onScreenshot;
        private Action<InputAction.CallbackContext> onKudos;

        /// <summary>
        /// Polls the current pressed state of the Submit action, as opposed to the performed event
        /// used by the callbacks.
        /// </summary>
        public bool SubmitIsPressed()
        {
            return InputActions.UI.Submit.IsPressed();
        }

        private void Awake()
        {
            // Set before anything else so other components can reach this controller as soon as it
            // wakes.
            Instance = this;

            messenger = IoC.Get<IEventAggregator>();

            // Enable switches on every action map in the asset, UI and Debug included, for the
            // life of the component.
            InputActions = new InputSystemActions();
            InputActions.Enable();

            // Each remote command maps onto a UI action of the matching name; Select and Back come
            // from SelectAction and BackAction.
            defaultControlBindings = new()
            {
                {
                    RemoteControlType.Generic, new Dictionary<RemoteControlCommandType, RemoteControlUiAction>
                    {
                        { RemoteControlCommandType.Increase, RemoteControlUiAction.Increase },
                        { RemoteControlCommandType.Decrease, RemoteControlUiAction.Decrease },
                        { RemoteControlCommandType.NavigateUp, RemoteControlUiAction.NavigateUp },
                        { RemoteControlCommandType.NavigateDown, RemoteControlUiAction.NavigateDown },
                        { RemoteControlCommandType.NavigateLeft, RemoteControlUiAction.NavigateLeft },
                        { RemoteControlCommandType.NavigateRight, RemoteControlUiAction.NavigateRight },
                        { RemoteControlCommandType.SelectAction, RemoteControlUiAction.Select },
                        { RemoteControlCommandType.BackAction, RemoteControlUiAction.Back },
                        { RemoteControlCommandType.Screenshot, RemoteControlUiAction.Screenshot },
                        { RemoteControlCommandType.Kudos, RemoteControlUiAction.Kudos },
                    }
                }
            };

            // On tvOS the touchscreen device is disabled so it feeds no input actions. The null
            // check covers platforms where no touchscreen exists.
            if (Platform.IsTvOs)
            {
                // Disable touch screen
                if (Touchscreen.current != null)
                {
                    InputSystem.DisableDevice(Touchscreen.current);
                }
            }
        }

        /// <summary>
        /// Subscribed with SubscribeBeginOnUIThread, so the dispatch below runs on the UI thread.
        /// </summary>
        void IHandle<RemoteControlCommandReceivedMessage>.Handle(RemoteControlCommandReceivedMessage message)
        {
            OnRemoteControlEvent(message.Type, message.Command);
        }

        private void OnRemoteControlEvent(RemoteControlType type, RemoteControlCommandType command)
        {
            // Uses the table for the message's type if one exists, else the Generic table. A type
            // with no entry therefore still resolves through Generic.
            if (defaultControlBindings.TryGetValue(type, out var commandBindings) ||
                defaultControlBindings.TryGetValue(RemoteControlType.Generic, out commandBindings))
            {
                // Both lookups must succeed. A command missing from the table, or any command
                // arriving while disabled (uiActionPairs empty), is dropped without logging.
                if (commandBindings.TryGetValue(command, out var uiAction) &&
                    uiActionPairs.TryGetValue(uiAction, out var unityAction))
                {
                    Log.Debug("Remote control command executed: {Type} {Command}", type, command);
                    // Passes a default CallbackContext; every wrapper in uiActionPairs discards
                    // its argument, so no real input data is needed.
                    unityAction?.Invoke(default);
                }
            }
        }

        /// <summary>
        /// Unity runs this after Awake, so messenger and InputActions are already set.
        /// </summary>
        private void OnEnable()
        {
            messenger?.SubscribeBeginOnUIThread(this);

            // Navigate needs the Vector2 value, so it gets a named method; the other wrappers
            // ignore the context.
            onNavigatePerformed = OnNavigatePerformed;
            onSubmit = _ =>
            {
                Submit?.Invoke();
            };
            onCancel = _ =>
            {
                Cancel?.Invoke();
            };
            onTab = _ =>
            {
                Tab?.Invoke();
            };
            onClick = _ =>
            {
                Click?.Invoke();
            };
            onPlay = _ =>
            {
                Play?.Invoke();
            };
            onScroll = _ =>
            {
                Scroll?.Invoke();
            };
            onKeyC = _ =>
            {
                KeyC?.Invoke();
            };
            onKeyL = _ =>
            {
                KeyL?.Invoke();
            };
            onKeyN = _ =>
            {
                KeyN?.Invoke();
            };
            onKeyE = _ =>
            {
                KeyE?.Invoke();
            };
            onNavigationTrigger = _ =>
            {
                NavigationTrigger?.Invoke();
            };
            onPointChange = _ =>
            {
                PointMove?.Invoke();
            };
            onF3Key = _ =>
            {
                ToggleDebugBar?.Invoke();
            };
            onToggleDebugBarWithNavigation = _ =>
            {
                ToggleDebugBarWithNavigation?.Invoke();
            };
            onSimulatorToggle = _ =>
            {
                SimulatorToggle?.Invoke();
            };
            onSimulatorDecreaseSmallStep = _ =>
            {
                SimulatorDecreaseSmallStep?.Invoke();
            };
            onSimulatorIncreaseSmallStep = _ =>
            {
                SimulatorIncreaseSmallStep?.Invoke();
            };
            onSimulatorDecreaseBigStep = _ =>
            {
                SimulatorDecreaseBigStep?.Invoke();
            };
            onSimulatorIncreaseBigStep = _ =>
            {
                SimulatorIncreaseBigStep?.Invoke();
            };
            onIncrease = _ =>
            {
                Increase?.Invoke();
            };
            onDecrease = _ =>
            {
                Decrease?.Invoke();
            };
            onScreenshot = _ =>
            {
                Screenshot?.Invoke();
            };
            onKudos = _ =>
            {
                Kudos?.Invoke();
            };
            // These five wrappers drive the EventSystem rather than a public callback. They are
            // only placed in uiActionPairs and bound to no input action.
            onUp = _ =>
            {
                NavigateUp();
            };
            onDown = _ =>
            {
                NavigateDown();
            };
            onLeft = _ =>
            {
                NavigateLeft();
            };
            onRight = _ =>
            {
                NavigateRight();
            };
            onSelect = _ =>
            {
                Select();
            };

            // Dictionary.Add throws on a duplicate key, so the Clear in OnDisable is what lets the
            // next OnEnable add these again.
            uiActionPairs.Add(RemoteControlUiAction.Select, onSelect);
            // Remote Back reuses onCancel, so it raises the same Cancel callback as the Cancel
            // input action.
            uiActionPairs.Add(RemoteControlUiAction.Back, onCancel);
            uiActionPairs.Add(RemoteControlUiAction.Increase, onIncrease);
            uiActionPairs.Add(RemoteControlUiAction.Decrease, onDecrease);
            uiActionPairs.Add(RemoteControlUiAction.NavigateUp, onUp);
            uiActionPairs.Add(RemoteControlUiAction.NavigateDown, onDown);
            uiActionPairs.Add(RemoteControlUiAction.NavigateLeft, onLeft);
            uiActionPairs.Add(RemoteControlUiAction.NavigateRight, onRight);
            uiActionPairs.Add(RemoteControlUiAction.Screenshot, onScreenshot);
            uiActionPairs.Add(RemoteControlUiAction.Kudos, onKudos);

            var uiActionMap = InputActions.UI;
            // Navigate does not map directly to a callback; OnNavigatePerformed splits its vector
            // into Up, Down, Left or Right.
            uiActionMap.Navigate.performed += onNavigatePerformed;
            uiActionMap.Submit.performed += onSubmit;
            uiActionMap.Cancel.performed += onCancel;
            uiActionMap.Tab.performed += onTab;
            uiActionMap.Click.performed += onClick;
            uiActionMap.Play.performed += onPlay;
            uiActionMap.ScrollWheel.performed += onScroll;
            uiActionMap.KeyC.performed += onKeyC;
            uiActionMap.KeyL.performed += onKeyL;
            uiActionMap.KeyN.performed += onKeyN;
            uiActionMap.KeyE.performed += onKeyE;
            uiActionMap.NavigationTrigger.performed += onNavigationTrigger;
            uiActionMap.Point.performed += onPointChange;
            uiActionMap.ToggleDebugBar.performed += onF3Key;
            // Increase, Decrease, Screenshot and Kudos share their wrappers with the remote table,
            // so both sources raise the same callbacks.
            uiActionMap.Increase.performed += onIncrease;
            uiActionMap.Decrease.performed += onDecrease;
            uiActionMap.Screenshot.performed += onScreenshot;
            uiActionMap.Kudos.performed += onKudos;

            // Same pattern for the Debug map, which holds the simulator and
            // debug-bar-with-navigation actions.
            var debugActionMap = InputActions.Debug;
            debugActionMap.SimulatorToggle.performed += onSimulatorToggle;
            debugActionMap.SimulatorDecreasePowerSmallStep.performed += onSimulatorDecreaseSmallStep;
            debugActionMap.SimulatorIncreasePowerSmallStep.performed += onSimulatorIncreaseSmallStep;
            debugActionMap.SimulatorDecreasePowerBigStep.performed += onSimulatorDecreaseBigStep;
            debugActionMap.SimulatorIncreasePowerBigStep.performed += onSimulatorIncreaseBigStep;
            debugActionMap.ToggleDebugBarWithNavigation.performed += onToggleDebugBarWithNavigation;
        }

        private void OnDisable()
        {
            // Stops remote messages first, so none arrives while the wrappers below are being
            // detached.
            messenger?.Unsubscribe(this);

            // Must mirror OnEnable one for one; any handler left out here stays attached to the
            // still-enabled asset.
            var uiActionMap = InputActions.UI;
            uiActionMap.Navigate.performed -= onNavigatePerformed;
            uiActionMap.Submit.performed -= onSubmit;
            uiActionMap.Cancel.performed -= onCancel;
            uiActionMap.Tab.performed -= onTab;
            uiActionMap.Click.performed -= onClick;
            uiActionMap.Play.performed -= onPlay;
            uiActionMap.ScrollWheel.performed -= onScroll;
            uiActionMap.KeyC.performed -= onKeyC;
            uiActionMap.KeyL.performed -= onKeyL;
            uiActionMap.KeyN.performed -= onKeyN;
            uiActionMap.KeyE.performed -= onKeyE;
            uiActionMap.NavigationTrigger.performed -= onNavigationTrigger;
            uiActionMap.Point.performed -= onPointChange;
            uiActionMap.ToggleDebugBar.performed -= onF3Key;
            uiActionMap.Increase.performed -= onIncrease;
            uiActionMap.Decrease.performed -= onDecrease;
            uiActionMap.Screenshot.performed -= onScreenshot;
            uiActionMap.Kudos.performed -= onKudos;

            var debugActionMap = InputActions.Debug;
            debugActionMap.SimulatorToggle.performed -= onSimulatorToggle;
            debugActionMap.SimulatorDecreasePowerSmallStep.performed -= onSimulatorDecreaseSmallStep;
            debugActionMap.SimulatorIncreasePowerSmallStep.performed -= onSimulatorIncreaseSmallStep;
            debugActionMap.SimulatorDecreasePowerBigStep.performed -= onSimulatorDecreaseBigStep;
            debugActionMap.SimulatorIncreasePowerBigStep.performed -= onSimulatorIncreaseBigStep;
            debugActionMap.ToggleDebugBarWithNavigation.performed -= onToggleDebugBarWithNavigation;

            // Emptying the table makes OnRemoteControlEvent ignore commands until the next
            // OnEnable.
            uiActionPairs.Clear();
        }

        /// <summary>
        /// The four remote directions share SendNavigateEvent and differ only in the MoveDirection
        /// passed.
        /// </summary>
        private void NavigateUp() => SendNavigateEvent(MoveDirection.Up);

        private void NavigateDown() => SendNavigateEvent(MoveDirection.Down);

        private void NavigateLeft() => SendNavigateEvent(MoveDirection.Left);

        private void NavigateRight() => SendNavigateEvent(MoveDirection.Right);

        /// <summary>
        /// Does nothing if there is no EventSystem or nothing is selected. An interactable Button
        /// gets its onClick invoked directly. Any other selected object, including a
        /// non-interactable Button, receives a submit event through ExecuteEvents instead.
        /// </summary>
        private void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
            {
                var button = eventSystem.currentSelectedGameObject.GetComponent<Button>();
                if (button != null && button.interactable)
                {
                    button.onClick.Invoke();
                }
                else
                {
                    ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem),
                        ExecuteEvents.submitHandler);
                }
                // Raises the public Submit callback after the selected object has acted, mirroring
                // the Submit input action.
                onSubmit?.Invoke(default);
            }
        }

        /// <summary>
        /// Builds a move event for the selected object, much as the EventSystem's input module does
        /// for arrow keys. With no selection nothing moves and NavigationTrigger does not fire.
        /// </summary>
        private void SendNavigateEvent(MoveDirection direction)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
            {
                // moveVector is the unit vector for the direction; MoveDirection.None falls
                // through to Vector2.zero. moveDir carries the same direction.
                var moveEvent = new AxisEventData(eventSystem)
                {
                    moveVector = direction switch
                    {
                        MoveDirection.Up => Vector2.up,
                        MoveDirection.Down => Vector2.down,
                        MoveDirection.Left => Vector2.left,
                        MoveDirection.Right => Vector2.right,
                        _ => Vector2.zero
                    },
                    moveDir = direction
                };

                // A Selectable receiving the move event picks its neighbour from moveDir.
                // NavigationTrigger is raised only after that move.
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, moveEvent, ExecuteEvents.moveHandler);
                onNavigationTrigger?.Invoke(default);
            }
        }

        /// <summary>
        /// Axes are tested in order: y below, y above, x below, x above, so only one callback
        /// fires. For example, (0.9, -0.9) fires only Down, and (0.7, 0.0) fires nothing because
        /// 0.7 does not pass 0.8.
        /// </summary>
        private void OnNavigatePerformed(InputAction.CallbackContext context)
        {
            var navigateValue = context.ReadValue<Vector2>();
            if (navigateValue.y < -0.8f) // Just a small threshold for triggers/gamepads
            {
                Down?.Invoke();
            }
            else if (navigateValue.y > 0.8f)
            {
                Up?.Invoke();
            }
            else if (navigateValue.x < -0.8f)
            {
                Left?.Invoke();
            }
            else if (navigateValue.x > 0.8f)
            {
                Right?.Invoke();
            }
        }

        /// <summary>
        /// The null check covers the case where Awake never created the asset. Disable comes before
        /// Dispose so the asset's actions are switched off first.
        /// </summary>
        private void OnDestroy()
        {
            if (InputActions == null)
            {
                return;
            }

            InputActions.Disable();
            InputActions.Dispose();
        }
    }
}
