/*
 * Forwards pointer enter, move and leave events on its target to three optional callbacks. The
 * move callback receives the position local to the target, and no event's propagation is stopped.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    /// <summary>
    /// Reports the pointer entering, moving over (with its position local to the target) and
    /// leaving its target.
    /// </summary>
    public class HoverManipulator : PointerManipulator
    {
        public Action OnEnter { get; set; }
        public Action<Vector2> OnHover { get; set; }
        public Action OnLeave { get; set; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerEnterEvent>(Enter);
            target.RegisterCallback<PointerMoveEvent>(Move);
            target.RegisterCallback<PointerLeaveEvent>(Leave);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerEnterEvent>(Enter);
            target.UnregisterCallback<PointerMoveEvent>(Move);
            target.UnregisterCallback<PointerLeaveEvent>(Leave);
        }

        private void Enter(PointerEnterEvent evt) => OnEnter?.Invoke();

        /// <summary>
        /// Runs for every move event the target receives, with no check that an enter came first.
        /// </summary>
        private void Move(PointerMoveEvent evt) => OnHover?.Invoke(evt.localPosition);

        private void Leave(PointerLeaveEvent evt) => OnLeave?.Invoke();
    }
}
