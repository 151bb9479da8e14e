/*
 * Toggles between ERG and non-ERG resistance control for a classic workout, from a button, the E
 * key or a remote SwitchControlMode action. All three routes end in SwitchErgModeState. That
 * method only acts when the training allows switching, delegates the actual switch to the
 * SwitchMode callback, then reads the resulting mode back from the training to style the button.
 * After each switch, a label names the new state and hides itself three seconds later.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Training;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutErgModeSwitch
{
    public class ErgModeWidget : UitkTemplateScript, ITrainingScreenWidget, IHandle<CompAppActionMessage>
    {
        private const int LabelTimeoutMs = 3_000;

        private readonly Button ergButton;
        private readonly Label ergLabel;
        /// <summary>
        /// A single reusable scheduled action that hides the label. DisplayLabel re-arms it on
        /// every switch.
        /// </summary>
        private readonly IVisualElementScheduledItem hideLabelScheduledItem;
        
        private bool isErgOn;
        
        private WorkoutTraining training;
        public Action SwitchMode { get; set; }
        
        /// <summary>
        /// False when no training is set, so every switch route is a no-op until SetTraining.
        /// </summary>
        private bool IsErgSwitchEnabled => training?.IsErgSwitchEnabled == true;

        public ErgModeWidget(VisualElement root) : base(root)
        {
            ergButton = root.AssertQ<Button>("ErgModeButton");
            ergLabel = root.AssertQ<Label>("InfoLabel");
            hideLabelScheduledItem = ergLabel.schedule.Execute(() => ergLabel.SetDisplay(false));
            
            ergButton.Clicked(SwitchErgModeState);

            // Shows ERG as on until SetTraining reads the training's real mode.
            isErgOn = true;
            ergButton.EnableInClassList("off", !isErgOn);
        }

        public void SwitchErgModeState()
        {
            if (!IsErgSwitchEnabled)
                return;
            
            // The switch itself is done by whoever assigned SwitchMode. The mode is then read back
            // rather than flipped locally, so the button reflects the training's actual state even
            // if the callback is unset or changes nothing.
            SwitchMode?.Invoke();

            isErgOn = training.ClassicWorkoutControlMode == ResistanceControlMode.ErgMode;
            ergButton.EnableInClassList("off", !isErgOn);

            DisplayLabel();
            
            AnalyticsExtensions.Fire(ParentScreen.AnalyticName + "/erg-mode-switch", isErgOn ? "erg-mode-switch-on" : "erg-mode-switch-off");
        }

        private void DisplayLabel()
        {
            ergLabel.text = isErgOn ? I18n.Get("ERGModeLabelOn") : I18n.Get("ERGModeLabelOff");
            ergLabel.SetDisplay(true);
            
            // Re-scheduling on each switch moves the hide time to three seconds after the latest
            // switch.
            hideLabelScheduledItem.ExecuteLater(LabelTimeoutMs);
        }

        public void SetTraining(WorkoutTraining newTraining)
        {
            training = newTraining;
            // The widget is hidden with no training and for FTP test workouts.
            if (training == null || training.MainRider.Workout.IsFtpTest)
            {
                SetDisplay(false);
                return;
            }

            isErgOn = training.ClassicWorkoutControlMode == ResistanceControlMode.ErgMode;
            ergButton.EnableInClassList("off", !isErgOn);
            // IsErgSwitchEnabled can change during the ride, so the enabled state is re-checked
            // every 500 ms as well as immediately.
            RegisterUpdateFunc(EnableControls, TimeSpan.FromMilliseconds(500));
            EnableControls();
        }

        private void EnableControls()
        {
            ergButton.SetSoftEnabled(IsErgSwitchEnabled);
        }

        protected override void OnAttach(AttachToPanelEvent evt)
        {
            base.OnAttach(evt);
            
            // The E shortcut works only while the widget is on a panel. OnDetach removes it, so
            // the shared InputController stops calling into a detached widget.
            InputController.Instance.KeyE += SwitchErgModeState;
        }

        protected override void OnDetach(DetachFromPanelEvent evt)
        {
            base.OnDetach(evt);
            
            InputController.Instance.KeyE -= SwitchErgModeState;
        }

        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            // Other incoming actions are ignored. Remote switches go through the same enable check
            // as the button.
            if (message.Action != CompAppIncomingActionType.SwitchControlMode)
                return;
            
            SwitchErgModeState();
        }
    }
}
