/*
 * Plays a click sound on input submit and cancel and acts as the app-wide sound switch. Awake adds
 * its own AudioSource and starts with all sound muted. OnEnable and OnDisable attach and detach
 * PlayClick on InputController.Instance events.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Sys.Sounds {
    /// <summary>
    /// Plays sounds depending on user actions
    /// </summary>
    public class SoundsController : MonoBehaviour {
        /// <summary>
        /// Loaded from Resources on the first click and then shared by every instance.
        /// </summary>
        private static readonly Lazy<AudioClip> ClickClip = new(() => Resources.Load<AudioClip>("Sounds/multimedia_click"));

        private AudioSource audioSource;

        private bool soundsEnabled;

        public bool SoundsEnabled {
            get { return soundsEnabled; }
            set { SetSoundsEnabled(value); }
        }

        /// <summary>
        /// Called on game start
        /// </summary>
        private void Awake() {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.volume = 0.5f;
            audioSource.playOnAwake = false;

            // Sound starts off, so nothing is heard until SoundsEnabled is set to true.
            SetSoundsEnabled(false);
        }

        private void OnEnable() {
            var inputController = InputController.Instance;
            inputController.Submit += PlayClick;
            inputController.Cancel += PlayClick;
        }

        private void OnDisable() {
            var inputController = InputController.Instance;
            inputController.Submit -= PlayClick;
            inputController.Cancel -= PlayClick;
        }

        public void PlayClick() {
            audioSource.clip = ClickClip.Value;
            // Setting the clip and calling Play again restarts the click from its start.
            audioSource.Play();
        }

        private void SetSoundsEnabled(bool enabled) {
            soundsEnabled = enabled;
            // AudioListener.volume is global, so this mutes or unmutes every sound in the app, not
            // only clicks.
            AudioListener.volume = enabled ? 1f : 0f;
        }
    }
}
