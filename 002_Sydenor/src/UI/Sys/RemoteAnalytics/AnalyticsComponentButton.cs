/*
 * Sends a button's interaction analytics event on a left click or a submit, but only for a button
 * that is or just was active and interactable. Awake caches the Button on the same object. Update
 * records each frame whether the button is active and interactable, so Press can still send when
 * the click itself disabled the button. Subclasses override SendAnalytics to add data and then
 * call base, which starts the send and raises EventSent.
 */
using System;
using PeldaRia.Analytics.Model;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Sys.RemoteAnalytics {
    public class AnalyticsComponentButton : AnalyticsInteractionComponentBase, IPointerClickHandler, ISubmitHandler {
        protected Button button;

        private bool wasActive;
        private bool wasInteractable;
        private bool buttonInit;

        /// <summary>
        /// Raised after every send attempt, including the case with no collector.
        /// </summary>
        public event EventHandler EventSent;

        protected override void Awake() {
            base.Awake();
            if (buttonInit) {
                return;
            }

            button = GetComponent<Button>();

            if (button == null) {
                // A Button on the same GameObject is required; without one Awake throws.
                throw new NullReferenceException(string.Format("button not found {0} {1}", gameObject.name, GetType()));
            }

            buttonInit = true;
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Right and middle clicks never send an event.
            if (button == null || eventData.button != PointerEventData.InputButton.Left) {
                return;
            }

            Press();
        }

        public void OnSubmit(BaseEventData eventData) {
            if (button == null) {
                return;
            }

            Press();
        }

        private void Update() {
            // Holds last frame's state for Press; both stay false until Awake has found the
            // button.
            wasActive = buttonInit && button.IsActive();
            wasInteractable = buttonInit && button.IsInteractable();
        }

        private void Press() {
            // Sends if the button is active now or was in the last Update, and likewise for
            // interactable. Example: a click handler that deactivates the button leaves IsActive
            // false, but wasActive is still true from the last frame, so the event is sent.
            if ((!wasActive && !button.IsActive()) || (!wasInteractable && !button.IsInteractable()) || !buttonInit) {
                return; // nothing to send...
            }

            SendAnalytics();
        }

        protected virtual void SendAnalytics() {
            var eventDataCollector = InteractionEventDataCollector;

            if (eventDataCollector != null) {
                // Can't consume the result memo..
                eventDataCollector.SendAsync().AsyncCall();
            }

            OnEventSent();
        }

        private void OnEventSent()
        {
            EventSent?.Invoke(this, EventArgs.Empty);
        }
    }
}
