using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Settings;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// Base of the UI Toolkit ride screens. Its widgets are the fields of the concrete screen
    /// that hold an ITrainingScreenWidget; they go inactive while nothing is ridden and hidden
    /// while the rider hides the UI.
    /// </summary>
    public abstract class TrainingScreen : UitkScreen, IScaling<TrainingScaling>
    {
        public const string UiHiddenClassName = "ui-hidden";
        public const string UiInactiveClassName = "ui-inactive";

        protected bool uiHidden;
        protected bool widgetsInactive;
        protected bool mockMode;
        protected TrainingScreenSettings trainingScreenSettings;
        protected UitkScreenController baseController;

        /// <summary>Whether the widgets are inactive now (no training ridden), for re-applying visibility.</summary>
        public bool TrainingUiInactive => widgetsInactive;

        public new BaseTrainingScreenController BaseController => base.BaseController as BaseTrainingScreenController;

        /// <summary>
        /// Every widget field of the concrete screen, read at call time so widgets made in
        /// LoadViews are included.
        /// </summary>
        public IEnumerable<ITrainingScreenWidget> Widgets =>
            GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(ITrainingScreenWidget).IsAssignableFrom(f.FieldType))
                .Select(f => f.GetValue(this) as ITrainingScreenWidget)
                .Where(w => w != null)
                .Distinct();

        protected virtual Vector2Int? MinimumReferenceResolution => null;
        protected virtual Vector2Int? MaximumReferenceResolution => null;

        Vector2Int? IScaling.MinimumReferenceResolution => MinimumReferenceResolution;
        Vector2Int? IScaling.MaximumReferenceResolution => MaximumReferenceResolution;

        public abstract void SetNewTraining(IRealRiderTraining<BaseRouteRider> training);

        /// <summary>Raised once the screen has closed; the training start ends the training on it.</summary>
        public event Action OnTrainingScreenClosed;

        public override void Close()
        {
            if (this == null)
                return;
            base.Close();
            OnTrainingScreenClosed?.Invoke();
        }

        public virtual void PauseRide()
        {
        }

        public virtual void ResumeRideWithCountDown()
        {
        }

        public virtual void StartCountDown(ITraining training, float newCountDown, Func<float, bool> onCountDownUpdateFunc = null)
        {
            UpdateWidgetVisibility(true);
        }

        public virtual void ShowFinishedPopUp(Func<Task> finishedAction = null)
        {
        }

        /// <summary>The controllers hand on a plain action to run once the pop-up is done.</summary>
        public void ShowFinishedPopUp(Action finishedAction) =>
            ShowFinishedPopUp(() =>
            {
                finishedAction?.Invoke();
                return Task.CompletedTask;
            });

        public virtual void HandleUserBanned(string userName, bool isMainRider)
        {
        }

        public virtual void ShowStartTrainingDialog()
        {
        }

        public virtual void HideStartTrainingDialog()
        {
        }

        /// <summary>
        /// Opens the in-ride settings for this ride on top of the screen.
        /// </summary>
        protected void OpenSettingsScreen(bool realityLevelModified)
        {
            var settingsScreen = UitkScreensManager.Instance.InstantiateScreen<InRideSettingsScreen>();
            settingsScreen.Set(trainingScreenSettings, realityLevelModified);
            Screens.Push(settingsScreen);
        }

        protected void ShowRiderBannedToast(string userName) =>
            new Toast($"{userName}: {I18n.Other.Get("netUserBannedInRoom")}", ToastStyle.Warning).Show();

        /// <summary>In the customization preview, hides an element the preview has no use for.</summary>
        protected void TryHideMockWidget(VisualElement element)
        {
            if (mockMode)
            {
                element?.SetDisplay(false);
            }
        }

        public virtual void SetHideUI(bool hide)
        {
            uiHidden = hide;
            UpdateWidgetVisibility(widgetsInactive);
        }

        /// <summary>
        /// A widget counts as visible when it is displayed, not switched off by the rider's
        /// customization, and the UI is neither hidden nor inactive.
        /// </summary>
        protected bool IsWidgetVisible(ITrainingScreenWidget widget) =>
            widget?.Root != null && !uiHidden && !widgetsInactive && widget.Root.GetDisplay()
            && (widget is not ICustomizableVisibility visibility || visibility.GetWidgetVisibility());

        protected virtual void UpdateWidgetVisibility(bool inactive)
        {
            widgetsInactive = inactive;
            foreach (var widget in Widgets)
            {
                widget.Root.EnableInClassList(UiInactiveClassName, inactive);
                widget.Root.EnableInClassList(UiHiddenClassName, uiHidden);
            }
        }
    }
}
