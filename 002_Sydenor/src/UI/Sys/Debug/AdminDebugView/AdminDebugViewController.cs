/*
 * Shows a row of admin debug panels (FPS, graphics quality, player debug and, when present, frame
 * timing) and switches them on or off together based on the local user settings. Awake builds the
 * panels, reads the current settings and lays them out once. Each Update then pushes the
 * visibility flag to every panel and lays them out again if a relayout was requested. Settings
 * messages (subscribed in Start) and size changes of the player panel only set flags, so the real
 * work waits for the next Update.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Performance;
using UnityEngine;
using Sydenor.Backend.Route.PerformanceTest;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
    public class AdminDebugViewController : MonoBehaviourWithLog
        , IHandle<UserSettingsLocalChangedMessage>
    {
        private RectTransform rectTransform;

        private FpsView fpsView;
        private GraphicsQualityView qraphicsQualityView;
        private SXPlayerDebugView sxPlayerView;
        private FrameTimingView frameTimingView;

        private BuildConfig buildConfig;

        private IEventAggregator messenger;

        private bool isVisible;
        /// <summary>
        /// Set by the player panel's SizeChanged callback and by a visibility change; UpdateViews
        /// clears it, so layout runs at most once per frame however many requests arrive.
        /// </summary>
        private bool needsLayout;
        
        protected float Width => rectTransform.rect.size.x;

        protected float Height => rectTransform.rect.size.y;

        #region Unity functions

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            this.fpsView = UIRect.Create<FpsView>(this.transform);
            this.qraphicsQualityView = UIRect.Create<GraphicsQualityView>(this.transform);
            this.sxPlayerView = UIRect.Create<SXPlayerDebugView>(this.transform);
            this.sxPlayerView.SizeChanged = () => this.needsLayout = true;

            this.buildConfig = BuildConfig.GetInstance();
            this.messenger = IoC.Get<IEventAggregator>();

            var settingsManager = IoC.Get<IUserSettingsManager>();
            // A missing settings manager or missing local settings both reach
            // ShouldBeVisible(null), which keeps the panels hidden.
            this.isVisible = ShouldBeVisible(settingsManager?.GetLocalSettings());

            // First pass so the panels have their visibility and position before the first frame,
            // without waiting for Update.
            UpdateViews();
            LayoutAdminDebugView();
        }

        private void Start()
        {
            // SubscribeBeginOnUIThread delivers Handle on the UI thread, the same thread on which
            // Update reads the flags it sets.
            this?.messenger?.SubscribeBeginOnUIThread(this);
        }

        private void OnDestroy()
        {
            this.messenger?.Unsubscribe(this);
        }

        private void Update()
        {
            UpdateViews();
        }
        #endregion

        #region Update the view

        private void UpdateViews()
        {
            this.fpsView.Active = this.isVisible;
            this.qraphicsQualityView.Active = this.isVisible;

            if (this.frameTimingView != null)
            {
                this.frameTimingView.Active = this.isVisible;
            }

            // The player panel stays hidden, even with debug views on, while its controller has no
            // player.
            this.sxPlayerView.Active = this.isVisible && this.sxPlayerView.Controller.GetAvrPlayer() != null;

            if (this.needsLayout)
            {
                LayoutAdminDebugView();
                this.needsLayout = false;
            }
        }

        void OnRectTransformDimensionsChange()
        {
            LayoutAdminDebugView();
        }

        /// <summary>
        /// Places the panels left to right in one row that all share the same Top. The first panel
        /// starts at x = 150, and each later panel starts MARGIN (10) past the previous panel's
        /// Right edge. The row sits at y = 35 in debug builds and at 10 otherwise.
        /// </summary>
        void LayoutAdminDebugView()
        {
            const float MARGIN = 10;
            float x = 150;
            float y = this.buildConfig.IsDebug ? 35 : MARGIN;

            this.fpsView.Left = x;
            this.fpsView.Top = y;
            x = this.fpsView.Right + MARGIN;

            // When the frame timing panel is null it takes no slot, and graphics quality starts at
            // the FPS panel's Right + 10.
            if (this.frameTimingView != null)
            {
                this.frameTimingView.Left = x;
                this.frameTimingView.Top = y;
                x = this.frameTimingView.Right + MARGIN;
            }

            this.qraphicsQualityView.Left = x;
            this.qraphicsQualityView.Top = y;
            x = this.qraphicsQualityView.Right + MARGIN;

            this.sxPlayerView.Left = x;
            this.sxPlayerView.Top = y;
        }
        #endregion

        #region IHandle

        /// <summary>
        /// Null settings give false; otherwise the panels are visible if ShowDebugViews is on or if
        /// any performance test mode other than None is set.
        /// </summary>
        private static bool ShouldBeVisible(UserSettingsDataLocal settings)
        {
            if (settings == null)
            {
                return false;
            }

            return settings.ShowDebugViews || settings.PerformanceTestMode != PerformanceTestMode.None;
        }

        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
        {
            bool newIsVisible = ShouldBeVisible(message?.Data);
            // Only a real change updates the flag and requests a relayout, so repeated messages
            // with the same outcome cost nothing.
            if (this.isVisible == newIsVisible)
            {
                return;
            }

            this.isVisible = newIsVisible;
            this.needsLayout = true;
        }
        #endregion
    }
}
