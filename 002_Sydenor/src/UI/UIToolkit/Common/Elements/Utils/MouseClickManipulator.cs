/*
 * A UI Toolkit manipulator that turns a press and release on its target into a click, and can
 * repeat an action while the press is held. A pointer down on the target, or on a non-focusable
 * direct child, starts tracking, sets the pressed state and subscribes to InputController's
 * PointMove. Moving 25 or more, leaving, cancelling or losing capture ends tracking without a
 * click. A mouse up during tracking ends it and fires OnClick. A navigation submit fires OnClick
 * at once and runs its own repeat timer while submit stays pressed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    public class MouseClickManipulator : Manipulator
    {
        const float ClickMoveTolerance = 25f;

        bool tracking;
        /// <summary>
        /// Repeating needs a handler and both delay and interval above zero; passing zero timings
        /// to SetUpRepeat turns it off.
        /// </summary>
        bool RepeatedAction => OnRepeatedClick != null && delay > 0 && interval > 0;
        public Action<Vector2> OnClick { get; set; }
        public Action OnRepeatedClick { get; set; }
        IVisualElementScheduledItem repeatScheduler;
        IVisualElementScheduledItem submitRepeatScheduler;
        /// <summary>
        /// negativeInfinity marks an unknown position, so PointMoved cancels on any move instead of
        /// measuring the distance.
        /// </summary>
        Vector2 nativeDownPointerPosition = Vector2.negativeInfinity;
        long delay;
        long interval;

        public MouseClickManipulator()
        {
        }
        
        public MouseClickManipulator(Action clickAction)
        {
            OnClick = _ => clickAction?.Invoke();
        }

        public MouseClickManipulator(Action clickAction, Action repeatedClickAction, TimeSpan repeatDelay, TimeSpan repeatInterval)
        {
            OnClick = _ => clickAction?.Invoke();
            OnRepeatedClick = repeatedClickAction;
            SetUpRepeat(repeatDelay, repeatInterval);
        }

        /// <summary>
        /// Timings are truncated to whole milliseconds. Dropping the pointer repeat scheduler makes
        /// the next press build a new one with the new timings.
        /// </summary>
        public void SetUpRepeat(TimeSpan repeatDelay, TimeSpan repeatInterval)
        {
            this.delay = (long)repeatDelay.TotalMilliseconds;
            this.interval = (long)repeatInterval.TotalMilliseconds;
            
            if (repeatScheduler == null)
                return;

            repeatScheduler.Pause();
            repeatScheduler = null;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDownInternal);
            target.RegisterCallback<MouseUpEvent>(OnMouseUpInternal);
            target.RegisterCallback<PointerLeaveEvent>(OnPointerLeaveInternal);
            target.RegisterCallback<PointerCancelEvent>(OnPointerCancelInternal);
            target.RegisterCallback<PointerCaptureOutEvent>(OnPointerCaptureOutInternal);
            target.RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmitInternal);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDownInternal);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUpInternal);
            target.UnregisterCallback<PointerLeaveEvent>(OnPointerLeaveInternal);
            target.UnregisterCallback<PointerCancelEvent>(OnPointerCancelInternal);
            target.UnregisterCallback<PointerCaptureOutEvent>(OnPointerCaptureOutInternal);
            target.UnregisterCallback<NavigationSubmitEvent>(OnNavigationSubmitInternal);
            
            // Clears the pressed state so that a detached target is not left looking pressed.
            ButtonExtensions.SetPseudoStateActive(target, false);
        }
        
        private void OnPointerDownInternal(PointerDownEvent e)
        {
            if (tracking)
                return;
            // A press on a descendant counts only when it is a non-focusable direct child; any
            // other target is ignored.
            if (e.target != target)
            {
                if (!(e.target is VisualElement child && !child.focusable && target.Children().Any(x => x == e.target)))
                    return;
            }

            InputController.Instance.PointMove += PointMoved;
            tracking = true;
            ButtonExtensions.SetPseudoStateActive(target, true);
            // Stored in input-system screen coordinates for the distance check in PointMoved.
            nativeDownPointerPosition = Pointer.current?.position?.ReadValue() ?? Vector2.negativeInfinity;
            if (RepeatedAction)
            {
                // The scheduler is created once and reused; later presses only restart its delay.
                if (repeatScheduler == null)
                {
                    repeatScheduler = target.schedule.Execute(OnTimer)
                        .Every(interval)
                        .StartingIn(delay);
                }
                else
                {
                    repeatScheduler.ExecuteLater(delay);
                }
            }
        }
        
        private void OnTimer()
        {
            // Fires the repeat only while a press is being tracked.
            if (tracking)
                OnRepeatedClick?.Invoke();
        }
        
        private void OnSubmitTimer()
        {
            // Repeats while the submit input stays pressed, and pauses its scheduler on the first
            // tick after release.
            if (InputController.Instance.SubmitIsPressed())
                OnRepeatedClick?.Invoke();
            else
                submitRepeatScheduler?.Pause();
        }

        private void PointMoved()
        {
            var nativePointerPosition = Pointer.current?.position?.ReadValue() ?? Vector2.negativeInfinity;
            if (nativeDownPointerPosition != Vector2.negativeInfinity && nativePointerPosition != Vector2.negativeInfinity)
            {
                // Example: a press at (100,100) and a move to (115,120) is 25 away, which cancels;
                // a move to (110,110) is about 14 away and keeps tracking.
                var nativePointerDistance = (nativePointerPosition - nativeDownPointerPosition).magnitude;
                if (nativePointerDistance < ClickMoveTolerance)
                    return;
            }
            CancelTracking();
        }


        /// <summary>
        /// Leave, cancel and capture-out can all arrive for one press; this guard makes only the
        /// first of them undo the subscription and the pressed state.
        /// </summary>
        private void CancelTracking()
        {
            if (!tracking) 
                return;
            InputController.Instance.PointMove -= PointMoved;
            ButtonExtensions.SetPseudoStateActive(target, false);
            tracking = false;
            if (RepeatedAction)
                repeatScheduler?.Pause();
        }

        private void OnMouseUpInternal(MouseUpEvent e)
        {
            if (!tracking)
                return;
            // Tracking is cancelled before OnClick, so the handler runs with the press already
            // released; the click position is local to the target.
            CancelTracking();
            OnClick?.Invoke(e.localMousePosition);
        }

        private void OnPointerLeaveInternal(PointerLeaveEvent e)
        {
            CancelTracking();
        }

        private void OnPointerCancelInternal(PointerCancelEvent e)
        {
            CancelTracking();
        }

        private void OnPointerCaptureOutInternal(PointerCaptureOutEvent e)
        {
            CancelTracking();
        }

        private void OnNavigationSubmitInternal(NavigationSubmitEvent e)
        {
            // A submit has no pointer, so OnClick gets Vector2.zero and the pressed look is shown
            // briefly. Stopping propagation keeps ancestors from handling the same submit.
            SimulateClickPseudoClass();
            OnClick?.Invoke(Vector2.zero);
            e.StopPropagation();
            
            if (RepeatedAction)
            {
                if (submitRepeatScheduler == null)
                {
                    submitRepeatScheduler = target.schedule.Execute(OnSubmitTimer)
                        .Every(interval)
                        .StartingIn(delay);
                }
                else
                {
                    submitRepeatScheduler.ExecuteLater(delay);
                }
            }
        }

        private void SimulateClickPseudoClass()
        {
            // Sets the pressed state on the next scheduler tick and clears it about 100 ms later.
            target.schedule.Execute(() => ButtonExtensions.SetPseudoStateActive(target, true)).ExecuteLater(0);
            target.schedule.Execute(() => ButtonExtensions.SetPseudoStateActive(target, false)).ExecuteLater(100);
        }
    }
}
