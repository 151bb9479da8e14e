/*
 * Base for uGUI screens. It creates a dialog host on Initialize, routes the Cancel input to
 * OnEscape for the top screen only, and tracks a left safe-area offset in screen units that
 * subclasses can read. Shown dialogs that implement INavigableDialog take over navigation from the
 * screen until they are hidden. Close removes the screen from the navigation stack, or destroys it
 * directly when it is not in the stack, then raises Closed and unsubscribes from input. Each frame
 * also feeds an FPS metric collector.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Performance;
using UnityEngine;

namespace Sydenor.UI.Common.Screens
{
    public class BaseScreen : global::PeldaRia.UI.UIScreen, IScreen, IAddressableAnalyticView
    {
        private const string BackgroundImagePath = "Images/Design3/background";
        
        public event Action Closed;
        public event Action DialogToggled;

        public virtual string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// dialogsView is created only in Initialize, so this reads false until then.
        /// </summary>
        public bool HasActiveDialog => dialogsView != null && dialogsView.IsDialogActive;

        public bool KeepActive { get; set; }

        public bool IsOverlayScreen
        {
            get => Style == ScreenStyle.Overlay;
            set => Style = value ? ScreenStyle.Overlay : ScreenStyle.Plain;
        }
        
        public bool IsOnTop => ScreenSystem.Screens.TopScreen == this;
        
        protected float SafeAreaLeftOffset { get; private set; }

        private global::PeldaRia.UI.UIRawImage backgroundImage;
        private Design3DialogsView dialogsView;

        private IUserSettingsManager userSettingsManager;
        private IMetricDataCollector fpsMetricDataCollector;

        /// <summary>
        /// When no metric manager is registered, a dummy collector is used, so Update can always
        /// call it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            DisplayName = GetType().Name;
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            fpsMetricDataCollector =
                IoC.Get<IMetricManager>()?.CreateFpsMetricCollector(FpsCounter.SharedInstance) ?? new DummyMetricDataCollector();
            
            var inputController = InputController.Instance;
            // Every live screen subscribes to Cancel, so OnEscape checks IsOnTop to let only the
            // top screen react. Close removes the handler.
            inputController.Cancel += OnEscape;
        }

        protected override void Initialize()
        {
            base.Initialize();

            DialogsView.Active = false;
            // The dialog host is a child of the screen, and LayoutChildren sizes it to cover the
            // whole screen.
            dialogsView = UIRect.Create<Design3DialogsView>(transform, "dialogsView");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// The offset is computed before base.Start so that the first layout already includes it.
        /// </summary>
        protected override void Start()
        {
            UpdateSafeOffset();
            base.Start();
        }

        protected override void Update()
        {
            UpdateSafeOffset();
            base.Update();
            
            fpsMetricDataCollector.Update();
        }

        public override void OnEscape()
        {
            if(!IsOnTop) return;
            base.OnEscape();
        }

        public virtual bool NavigateToHome => false;

        public virtual bool AllowLegacyScaling => false;

        protected UserSettingsDataLocal UserSettingsLocal => userSettingsManager.GetLocalSettings();

        protected UserSettingsDataRemote UserSettingsRemote => userSettingsManager.GetRemoteSettings();

        public void ShowDialog(UIView dialog, Action completed = null)
        {
            dialogsView.ShowDialog(dialog, completed);
            TrySwitchToDialogNavigation(dialog);
            DialogToggled?.Invoke();
        }

        /// <summary>
        /// The dialog type is checked before hiding. Screen navigation is re-enabled only when the
        /// dialog had taken it over in ShowDialog.
        /// </summary>
        public override void HideDialog(UIView dialog, Action completed = null)
        {
            var wasNavigable = dialog is INavigableDialog;
            dialogsView.HideDialog(dialog, completed);
            
            if (wasNavigable)
            {
                UI.Common.Navigation.UINavigationToggler.TryEnableScreenNavigation(this);
            }
            DialogToggled?.Invoke();
        }

        public override void Close()
        {
            // Remove reports false when the screen is not in the stack. Destroying the object
            // directly then ensures it still goes away. Closed fires in both cases.
            if (!ScreenSystem.Screens.Remove(this, true))
            {
                Destroy(gameObject);
            }

            Closed?.Invoke();
            
            var inputController = InputController.Instance;
            inputController.Cancel -= OnEscape;
        }

        /// <summary>
        /// Call this after adding children later, so that dialogs still draw above them.
        /// </summary>
        protected void SetDialogsViewAsLastSibling()
        {
            dialogsView.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogsView.Size = Size;
            dialogsView.Position = Vector2.zero;

            if (backgroundImage != null)
            {
                backgroundImage.Size = Size;
                backgroundImage.Position = Vector2.zero;
            }
        }

        protected virtual void CreateBackgroundImage()
        {
            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            // Moving the image to the first sibling makes it draw behind every other child.
            backgroundImage.SetAsFirstSibling();
        }

        /// <summary>
        /// Runs every frame. The relative offset is multiplied by the screen Width. Example: 0.037
        /// * 1920 ≈ 71. Changes under 2 units are ignored, so small jitter does not trigger a
        /// relayout on every frame.
        /// </summary>
        private void UpdateSafeOffset()
        {
            var newOffset = SafeAreaHelper.IsCutoutOnTheLeft
                ? SafeAreaHelper.GetRelativeLeftOffset() * Width
                : 0f;
            
            if (Mathf.Abs(SafeAreaLeftOffset - newOffset) < 2f)
            {
                return;
            }

            SafeAreaLeftOffset = newOffset;
            NeedsLayoutChildren = true;
        }

        public virtual IAddressableViewAnalyticsData AnalyticPath =>
            new BasicAddressableViewAnalyticsData(name, global::PeldaRia.Analytics.Model.AnalyticsComponentType.Screen);

        private void TrySwitchToDialogNavigation(UIView dialog)
        {
            if (dialog is INavigableDialog navigableDialog)
            {
                UI.Common.Navigation.UINavigationToggler.TryDisableScreenNavigation(this);
                dialogsView.DialogNavigation.enabled = true;
                navigableDialog.UpdateNavigation(dialogsView.DialogNavigation);
            }
        }
    }
}
