/*
 * Drives a button that records a new lap during a route training. A click or an incoming
 * companion-app CreateLap action both reach CreateLap, which calls the lap factory given to Init
 * and shows a toast only when a lap comes back. SetTraining soft-enables the button only for a
 * RouteTraining. Update then keeps it enabled only while that training is Running. The button is
 * hidden for multilap or tutorial rides and, when customization is allowed, it follows the
 * customization manager's climb-widget setting for the current ride-screen variant. MockInit and
 * OnCustomizeUpdate reapply that visibility rule.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Laps
{
    public class LapButtonWidget : UitkTemplateScript, IHandle<CompAppActionMessage>, ITrainingScreenWidget, ICustomizableMock, ICustomizableAffected
    {
        private RouteTraining training;

        private TrainingState currentTrainingState;

        private Func<Lap> createLapAction;

        private readonly Button lapButton;

        private IRideScreenCustomizationManager customizationManager;

        private RideScreenVariant rideScreenVariant;

        private bool lapButtonDisabledByMode;

        private bool allowCustomization = false;

        /// <summary>
        /// When customization is off, the button counts as allowed without asking the manager.
        /// Otherwise the manager must already be set when this is read.
        /// </summary>
        private bool LapButtonAllowed => !allowCustomization || customizationManager.GetClimbWidget(rideScreenVariant).LapButtonVisibility;

        public LapButtonWidget([NotNull] VisualElement root) : base(root)
        {
            lapButton = root.AssertQ<Button>("LapButton");
            lapButton.Clicked(CreateLap, "new-lap");
        }

        public void SetTraining(ITraining trainingToSet)
        {
            training = trainingToSet as RouteTraining;
            lapButton.SetSoftEnabled(training != null);
        }

        public void Init(Func<Lap> lapAction, bool isMultilap, bool isTutorial, IRideScreenCustomizationManager manager, RideScreenVariant variant, bool allowCustomization = true)
        {
            rideScreenVariant = variant;
            customizationManager = manager;
            createLapAction = lapAction;
            // Multilap and tutorial rides hide the button whatever the customization says.
            lapButtonDisabledByMode = isMultilap || isTutorial;
            this.allowCustomization = allowCustomization;
            UpdateVisibility();
        }

        protected override void Update()
        {
            base.Update();
            // Nothing is tracked without a route training, and no polling is done while the button
            // isn't visible.
            if (training is null || !lapButton.visible)
            {
                return;
            }

            var state = training.State;
            // The enabled state is rewritten only when the training state changes, so the button
            // is enabled on entering Running and disabled on any change to another state.
            if (state == currentTrainingState)
            {
                return;
            }
            
            currentTrainingState = state;
            lapButton.SetSoftEnabled(currentTrainingState == TrainingState.Running);
        }

        private void UpdateVisibility()
        {
            lapButton.SetDisplay(!lapButtonDisabledByMode && LapButtonAllowed);
        }

        private void CreateLap()
        {
            // A missing factory or a null lap ends here silently, so no toast appears when no lap
            // was created.
            var lap = createLapAction?.Invoke();
            if (lap is null)
            {
                return;
            }

            new Toast(I18n.Training.Get("trainingLapCreatedMessageText"), ToastStyle.Info.With(iconPath: "Images/Design3/Toast/icon-lap")).Show();
        }

        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            // Every other companion-app action is ignored.
            if (message.Action != CompAppIncomingActionType.CreateLap)
            {
                return;
            }

            CreateLap();
        }

        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            rideScreenVariant = variant;
            // With no Init call, the manager comes from the IoC container, and allowCustomization
            // keeps its value.
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            UpdateVisibility();
        }

        void ICustomizableAffected.OnCustomizeUpdate()
        {
            UpdateVisibility();
        }
    }
}
