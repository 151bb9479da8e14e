/*
 * TouchClickManipulator gives a target element one click callback that fires for both pointer
 * clicks and navigation submits. It briefly turns on the active pseudo-state to show press
 * feedback, then stops the event from propagating further. Clicks are accepted only on the target
 * itself or on its non-focusable direct children.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    public class TouchClickManipulator : Manipulator
    {
        public Action<Vector2> OnClick { get; set; }

        /// <summary>
        /// With this constructor OnClick stays null, and both handlers ignore events until it is
        /// assigned.
        /// </summary>
        public TouchClickManipulator()
        {
            
        }

        /// <summary>
        /// Wraps a position-less action so the position argument is discarded.
        /// </summary>
        public TouchClickManipulator(Action action)
        {
            OnClick = _ =>
            {
                action?.Invoke();
            };
        }
        
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<ClickEvent>(OnClickInternal);
            target.RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmitInternal);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<ClickEvent>(OnClickInternal);
            target.UnregisterCallback<NavigationSubmitEvent>(OnNavigationSubmitInternal);
        }

        private void OnClickInternal(ClickEvent e)
        {
            if (OnClick is null)
            {
                return;
            }
            // only allow click events routed directly to the target or to clickable children (children that don't have focusable = true)
            bool shouldHandleClick = e.target == target || ((e.target is VisualElement vEl) && (!vEl.focusable) && target.Children().Any(x => x == e.target));
            if (!shouldHandleClick)
            {
                return;
            }
            SimulateClickPseudoClass();
            // Pointer clicks pass the position in the target's local space. Navigation submits
            // have no position and pass Vector2.zero.
            OnClick(e.localPosition);
            e.StopPropagation();
        }

        private void OnNavigationSubmitInternal(NavigationSubmitEvent e)
        {
            if (OnClick is null)
            {
                return;
            }
            SimulateClickPseudoClass();
            OnClick(Vector2.zero);
            e.StopPropagation();
        }

        private void SimulateClickPseudoClass()
        {
            // The active state is switched on at the next scheduler tick and switched off about
            // 100 ms later, giving the same brief pressed look for touch and submit.
            target.schedule.Execute(() =>
            {
                ButtonExtensions.SetPseudoStateActive(target, true);
            }).ExecuteLater(0);
            target.schedule.Execute(() =>
            {
                ButtonExtensions.SetPseudoStateActive(target, false);
            }).ExecuteLater(100);
        }
    }
}
