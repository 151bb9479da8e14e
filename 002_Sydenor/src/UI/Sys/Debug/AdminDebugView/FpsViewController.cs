/*
 * Feeds an FpsView from the shared FpsCounter and marks performance-test mode with a pulsing red
 * border. Awake reads the starting test flag from the local settings, and Start takes the counter.
 * Every Update then refreshes the text (only on every tenth counter frame) and the border. Each
 * settings-change message recomputes the test flag.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Performance;
using UnityEngine;
using Sydenor.Backend.Route.PerformanceTest;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
    public class FpsViewController : ViewController
        , IHandle<UserSettingsLocalChangedMessage>
    {
        private FpsCounter fpsCounter;

        private FpsView view;

        private bool isPerformanceTestActive;

        protected override void Awake()
        {
            base.Awake();
            this.view = this.GetComponent<FpsView>();

            var settingsManager = IoC.Get<IUserSettingsManager>();
            this.isPerformanceTestActive = IsPerformanceTestActive(settingsManager?.GetLocalSettings());
        }

        protected override void Start()
        {
            base.Start();
            // Until this is set, UpdateFps returns early and the label keeps its previous text.
            this.fpsCounter = FpsCounter.SharedInstance;
        }

        void Update()
        {
            UpdateFps();
            UpdateBorder();
        }

        private void UpdateFps()
        {
            if (this.fpsCounter == null)
            {
                return;
            }

            // Update text every 10th frame
            const int INTERVAL = 10;

            // Keyed on the counter's own frame index, so the text changes only when that index is
            // a multiple of 10 (e.g. 10, 20, 30), which keeps the digits readable.
            if (this.fpsCounter.FrameIndex % INTERVAL == 0)
            {
                this.view.SetFps(this.fpsCounter.Fps);
            }
        }

        private void UpdateBorder()
        {
            if (this.isPerformanceTestActive)
            {
                // PingPong makes the alpha rise from 0 to 1 and fall back over two seconds, e.g.
                // at Time.time 1.5 the alpha is 0.5.
                float a = Mathf.PingPong(Time.time, 1);
                view.SetBorder(4, new Color(1, 0, 0, a));
            }
            else
            {
                // Width 0 and a clear color remove the border. This is reapplied every frame while
                // no test runs.
                view.SetBorder(0, Color.clear);
            }
        }

        #region IHandle

        private static bool IsPerformanceTestActive(UserSettingsDataLocal settings)
        {
            if (settings == null)
            {
                return false;
            }

            // Any mode other than None counts as active; null settings count as inactive.
            return settings.PerformanceTestMode != PerformanceTestMode.None;
        }

        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
        {
            this.isPerformanceTestActive = IsPerformanceTestActive(message?.Data);
        }
        #endregion
    }
}
