/*
 * Connects the kudos view to the backend. It forwards button presses to KudosManager, shows kudos
 * from KudosReceivedMessage, and keeps the view's visibility and button icons in step with
 * settings changes, dialogs and overlays. Start resolves services from IoC and the training screen
 * from parent components, then subscribes to the events that OnDestroy removes. It also projects a
 * rider's 3D position to viewport coordinates so the view can pin a marker on that rider.
 */
#nullable enable
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.AR;
using PeldaRia.UI.Controller;
using Sydenor.Utils;
using System.Linq;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Kudos
{
    public class KudosViewController : ViewController, IHandle<KudosReceivedMessage>, IHandle<UserSettingsLocalChangedMessage>
    {
        private KudosManager kudosManager = default!;
        private TrainingScreenController trainingScreenController = default!;
        private TrainingScreenBase screen = default!;
        private IUserSettingsManager userSettingsManager = default!;
        private IUserProfileManager userProfileManager = default!;

        private KudosViewBase view = default!;

        /// <summary>
        /// Lies outside the 0..1 viewport range with negative depth, so the view's visibility test
        /// always hides a marker given this value.
        /// </summary>
        private Vector3 invalidPosition = new(-1.0f, -1.0f, -1.0f);
        
        /// <summary>
        /// Also false when no TrainingScreenController was found among the parents.
        /// </summary>
        private bool AreKudosAllowed => kudosManager.AreKudosAllowed() && null != trainingScreenController;
        /// <summary>
        /// Sending is blocked while the training screen shows any dialog or overlay.
        /// </summary>
        private bool CanSendKudos => kudosManager.CanSendKudos && !screen.HasActiveDialog && !screen.HasActiveOverlay;

        protected override void Start()
        {
            base.Start();

            kudosManager = IoC.Get<KudosManager>();
            trainingScreenController = GetComponentInParent<TrainingScreenController>();
            screen = trainingScreenController.GetComponent<TrainingScreenBase>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();

            view = GetComponent<KudosViewBase>();

            kudosManager.CanSendKudosChanged += OnCanSendKudosChanged;
            screen.DialogToggled += OnDialogToggled;
            screen.OverlayToggled += OnDialogToggled;

            view.Active = AreKudosAllowed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // kudosManager is null when Start has not run, in which case no handlers were added.
            if (null == kudosManager)
            {
                return;
            }

            kudosManager.CanSendKudosChanged -= OnCanSendKudosChanged;
            screen.DialogToggled -= OnDialogToggled;
            screen.OverlayToggled -= OnDialogToggled;
        }

        public void SendKudos(KudosType type)
        {
            if (!CanSendKudos)
            {
                return;
            }

            var result = kudosManager.SendKudos(type);
            // Only the Error result shows a toast; every other result is silent.
            if (result == SendKudosResult.Error)
            {
                ToastFactory.Create(ToastStyle.Error, I18n.Get("KudosFailedToSend")).Show();
            }
        }

        public void TryShowView()
        {
            if (AreKudosAllowed)
            {
                view.Active = true;
                // Navigation is refreshed after each visibility change, both here and in HideView.
                screen.UpdateNavigation();
            }
        }

        public void HideView()
        {
            view.Active = false;
            screen.UpdateNavigation();
        }

        public Vector3 GetKudosViewportPoint(string firebaseUid)
        {
            if (null == trainingScreenController.ARController)
            {
                return invalidPosition;
            }

            // Markers are placed only in video view mode.
            if (trainingScreenController.ViewMode != TrainingViewMode.Video)
            {
                return invalidPosition;
            }

            var riderObject = trainingScreenController.ARController.GetRiderObject(firebaseUid);

            if (riderObject != null)
            {
                var point = riderObject.transform.position;
                // Uses the panorama camera when it is active and enabled, otherwise the standard
                // camera.
                var camera = trainingScreenController.ARController.PanoramaCamera.isActiveAndEnabled
                    ? trainingScreenController.ARController.PanoramaCamera
                    : trainingScreenController.ARController.UnityCamera;

                var cameraRotation = camera.transform.eulerAngles.z;
                var yaw = riderObject.transform.localScale.y;
                (float x, float y) = VectorUtils.GetVectorFromAngle(cameraRotation, 1.8f * yaw);

                point.x -= x;
                point.y += y;

                // Unity returns x and y in 0..1 for on-screen points and z as distance from the
                // camera, which the view uses for scaling.
                return camera.WorldToViewportPoint(point);
            }

            return invalidPosition;
        }

        public void Handle(KudosReceivedMessage receivedMessage)
        {
            if (!AreKudosAllowed)
            {
                return;
            }

            // Kudos that arrive while the view is hidden are discarded, not shown later.
            if (!view.Active)
            {
                return;
            }

            // The sender must be one of the current training's riders; with no training or an
            // unknown uid, the message is ignored.
            var sender = trainingScreenController.Training?.AllRiders.FirstOrDefault(r => r.FirebaseUid == receivedMessage.SenderFirebaseUid);
            if (null == sender)
            {
                return;
            }

            // The card is highlighted when the sender is the signed-in user.
            var isMainRider = sender?.FirebaseUid == userProfileManager.GetUser().FirebaseUid;
            view.ShowKudosInfo(sender.NameShort, receivedMessage.Type, isMainRider);

            // Rider markers appear only when rider labels are turned off.
            if (!userSettingsManager.GetLocalSettings().AreRiderLabelsEnabled())
            {
                view.ShowKudosImage(receivedMessage.SenderFirebaseUid, receivedMessage.Type);
            }
        }

        public void Handle(UserSettingsLocalChangedMessage userSettingsChangedMessage)
        {
            if (AreKudosAllowed)
            {
                TryShowView();
            }
            else
            {
                HideView();
            }
        }

        /// <summary>
        /// Dialogs and overlays share this handler, since both affect CanSendKudos.
        /// </summary>
        private void OnDialogToggled()
        {
            OnCanSendKudosChanged(CanSendKudos);
        }


        private void OnCanSendKudosChanged(bool canSend)
        {
            // The argument is ignored and CanSendKudos is recomputed, so the dialog and overlay
            // state is always included.
            view.ToggleKudosAvailabilty(CanSendKudos);
        }
    }
}
