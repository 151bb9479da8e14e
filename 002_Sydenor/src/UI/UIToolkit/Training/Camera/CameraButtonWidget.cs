/*
 * Shows a camera-mode button and a short-lived mode label on the training screen, but only while a
 * route rider is set and the AR controller is a 360 version. A 300 ms polling update compares the
 * controller's video mode with the last mode seen. When it changes, the update restyles the button
 * and shows a localized label that hides itself after three seconds. Clicks cycle to the next
 * mode, and companion-app action messages set a mode directly. Both mark the change as manual, so
 * the label shows even when the host's display check says no, and both run the update at once.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Translation;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AR;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Camera
{
    public class CameraButtonWidget : UitkTemplateScript, IHandle<CompAppActionMessage>,
                                      ITrainingScreenWidget
    {
        private TrainingARController         arController;
        private readonly Button              cameraButton;
        private readonly VisualElement       infoLabelBox;
        private readonly Label               infoLabel;
        /// <summary>
        /// Host-supplied check, consulted only for mode changes the widget did not cause itself.
        /// </summary>
        private readonly Func<bool>         canDisplayLabel;
        /// <summary>
        /// Last mode shown. It starts at the enum default, so the constructor's ShowCameraSwitch
        /// styles the button for that value before any controller is known.
        /// </summary>
        private          VideoControlMode    currentVideoControlMode;
        private          IRouteRider         rider;
        private          IVisualElementScheduledItem autoHideLabelScheduledItem;

        public CameraButtonWidget(VisualElement controlButtonsRoot, Func<bool> canDisplayLabelFunc) : base(controlButtonsRoot.AssertQ("CameraButtonWidget"))
        {
            cameraButton = controlButtonsRoot.AssertQ<Button>("CameraButton");
            infoLabelBox = controlButtonsRoot.AssertQ("InfoLabel");
            infoLabel    = infoLabelBox.AssertQ<Label>();

            canDisplayLabel = canDisplayLabelFunc;

            cameraButton.Clicked(SwapCameraMode, "swap-camera-mode");

            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(300));

            ShowCameraSwitch();
        }

        #region ITrainingScreenWidget

        public void Init([CanBeNull] TrainingARController trainingARController)
        {
            arController = trainingARController;
        }

        public void SetRider([CanBeNull] SydenorRider newRider)
        {
            // A rider that is not an IRouteRider becomes null, which keeps the widget hidden in
            // SparseUpdate.
            rider = newRider as IRouteRider;
        }

        #endregion

        private void SparseUpdate()
        {
            if (rider == null)
            {
                Root.SetDisplay(false);
                return;
            }

            if (arController == null || !arController.AR360Version)
            {
                Root.SetDisplay(false);
                return;
            }

            SetDisplay(true);


            // Only a change in the controller's mode refreshes the button and label, so the 300 ms
            // tick does not pop the label up again on every run.
            if (currentVideoControlMode == arController.VideoControlMode)
            {
                return;
            }

            currentVideoControlMode = arController.VideoControlMode;

            ShowCameraSwitch();
        }

        private void ShowCameraSwitch()
        {
            cameraButton.EnableInClassList("front", currentVideoControlMode == VideoControlMode.Front);
            cameraButton.EnableInClassList("rear", currentVideoControlMode == VideoControlMode.Rear);
            cameraButton.EnableInClassList("autopanorama", currentVideoControlMode == VideoControlMode.AutoPanorama);

            // Manual swaps skip the host's check. A null check function also lets the label
            // through, because null == false is false.
            if (!manuallySwapped)
            {
                if (canDisplayLabel?.Invoke() == false)
                {
                    return;
                }
            }

            infoLabel.text = currentVideoControlMode switch
                             {
                                 VideoControlMode.Front         => I18n.Get("RideScreenCameraModeFront"),
                                 VideoControlMode.Rear          => I18n.Get("RideScreenCameraModeRear"),
                                 VideoControlMode.AutoPanorama  => I18n.Get("RideScreenCameraModeAutoPanorama"),
                                 _                              => string.Empty,
                             };
            infoLabelBox.SetDisplay(true);

            // Pausing the pending hide before scheduling a new one restarts the 3000 ms countdown,
            // so rapid swaps keep the label up until three seconds after the last one.
            autoHideLabelScheduledItem?.Pause();
            autoHideLabelScheduledItem = Root.schedule.Execute(() =>
                                                               {
                                                                   infoLabelBox.SetDisplay(false);
                                                                   autoHideLabelScheduledItem = null;
                                                               }).StartingIn(3000);


            // Cleared so that a later mode change coming only from the controller goes through
            // canDisplayLabel again.
            manuallySwapped = false;
        }

        private bool manuallySwapped;

        private void SwapCameraMode()
        {
            if (arController == null)
            {
                return;
            }

            var numberOfModes = Enum.GetValues(typeof(VideoControlMode)).Length;

            // Treats the enum as contiguous values from zero and wraps around: with three members
            // and a current value of 2, (2 + 1) % 3 gives 0.
            var newMode = (VideoControlMode) (((int) currentVideoControlMode + 1) % numberOfModes);

            arController.SetVideoControlMode(newMode);
            manuallySwapped = true;

            // Runs at once instead of waiting for the next 300 ms tick. The label updates only if
            // the controller now reports a mode different from the one last shown.
            SparseUpdate();
        }

        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            if (arController == null)
            {
                return;
            }

            switch (message.Action)
            {
                case CompAppIncomingActionType.SetCameraModeAutoPanorama:
                    arController.SetVideoControlMode(VideoControlMode.AutoPanorama);
                    break;
                case CompAppIncomingActionType.SetCameraModeFrontView:
                    arController.SetVideoControlMode(VideoControlMode.Front);
                    break;
                case CompAppIncomingActionType.SetCameraModeRearView:
                    arController.SetVideoControlMode(VideoControlMode.Rear);
                    break;
                default:
                    // Other actions return here, leaving manuallySwapped untouched and skipping
                    // the immediate update.
                    return;
            }

            manuallySwapped = true;
            SparseUpdate();
        }
    }
}
