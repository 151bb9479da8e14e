/*
 * Repeats Action while the button is held down, by pointer or, while selected, by the UI submit
 * input. A press starts a coroutine that waits half a second and then sets pressed. From then on,
 * Update invokes Action whenever more than 0.15 s has passed since the last call. Releasing,
 * leaving the button, losing selection or disabling stops pending coroutines and clears pressed,
 * so a short tap never starts the repeat.
 */
using System;
using System.Collections;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Sydenor.UI.Common.Buttons
{
    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonHoldDownExtension : SimpleButtonExtension, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private readonly TimeSpan actionInterval = TimeSpan.FromSeconds(0.15f);

        private const float TransitionDelay = 0.5f;
        private bool pressed;
        private bool selected;

        private TimeSpan lastActionTime;

        private InputAction submitAction;

        public Action Action { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Needs InputController.Instance to exist when Awake runs.
            this.submitAction = InputController.Instance.InputActions.UI.Submit;
        }

        protected void Update()
        {
            this.CheckSubmit();

            if (this.pressed && Clock.Now - this.lastActionTime > this.actionInterval)
            {
                this.Action?.Invoke();
                this.lastActionTime = Clock.Now;
            }
        }

        private void OnDisable()
        {
            this.ReleaseHold();
        }

        private void CheckSubmit()
        {
            if (!this.selected)
            {
                return;
            }

            // A press needs both checks this frame; a release is checked only when no press was
            // seen.
            if (this.submitAction.triggered && this.submitAction.WasPressedThisFrame())
            {
                this.StartCoroutine(this.HoldDown());
            }
            else if (this.submitAction.WasReleasedThisFrame())
            {
                this.ReleaseHold();
            }
        }

        private void ReleaseHold()
        {
            // Also cancels a HoldDown still inside its half-second delay, so nothing sets pressed
            // after release.
            this.StopAllCoroutines();

            this.pressed = false;
        }

        private IEnumerator HoldDown()
        {
            yield return new WaitForSeconds(TransitionDelay);

            this.pressed = true;
            // Zeroed so the first repeat waits only until Clock.Now exceeds the interval.
            this.lastActionTime = TimeSpan.Zero;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this.StartCoroutine(this.HoldDown());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            this.ReleaseHold();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.ReleaseHold();
        }

        public void OnSelect(BaseEventData eventData)
        {
            this.selected = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            this.selected = false;
            this.ReleaseHold();
        }
    }
}
