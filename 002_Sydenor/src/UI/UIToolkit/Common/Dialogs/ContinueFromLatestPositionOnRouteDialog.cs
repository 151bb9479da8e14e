/*
 * Turns the start-over-or-teleport dialog into a prompt to resume from the last position on the
 * route or start over, using translated title, description and continue-button text. While it is
 * open it is published to the app state as a ResumeOrRestartJustRide dialog, and that entry is
 * cleared on close. A companion app can answer it through dialog-action messages, which run the
 * same resume and start-over actions as the on-screen buttons. The background overlay is shown
 * only when the constructor is asked for it.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Translation;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class ContinueFromLatestPositionOnRouteDialog : StartOverOrTeleportDialog, IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        /// <summary>
        /// Chosen at construction and never changed, so the overlay choice holds for the dialog's
        /// whole life.
        /// </summary>
        private readonly bool showOverlay;

        /// <summary>
        /// Without the overlay, a new style with a clear overlay colour is returned, so the screen
        /// behind is not dimmed. With the overlay, the base style is used.
        /// </summary>
        public override PlacementStyle Style
        {
            get
            {
                if (!showOverlay)
                {
                    return new PlacementStyle { OverlayColor = Color.clear };
                }

                return base.Style;
            }
        }

        public ContinueFromLatestPositionOnRouteDialog(ITraining training, PedalingChecker pedalingChecker, Action startOverAction, Action teleportAction, bool showOverlay = false) : base(training, pedalingChecker, startOverAction, teleportAction)
        {
            this.showOverlay = showOverlay;
            
            titleLabel.text = I18n.Get("RideScreenContinueFromLastPositionDialogTitle");
            descriptionLabel.text = I18n.Get("RideScreenContinueFromLastPositionDialogDescription");
            continueButton.text = I18n.Get("RideScreenContinueFromLastPositionDialogLastLocationButton").ToUpper();

            // Publishes the dialog so a companion app can show it and send actions back. This is
            // skipped when appStateProvider is null.
            appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.ResumeOrRestartJustRide, null);
        }

        /// <summary>
        /// Clears the app-state entry before the base close runs the chosen action, so the
        /// companion app stops offering a dialog that is already gone.
        /// </summary>
        protected override void CloseAnd(Action action)
        {
            appStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.ResumeOrRestartJustRide);
            base.CloseAnd(action);
        }
        
        /// <summary>
        /// Ignores messages that are not dialog actions, that carry no data, or that target another
        /// dialog type. Resume and Restart are checked separately, and any other action does
        /// nothing.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (message.Action != CompAppIncomingActionType.DialogAction || message.Data == null)
            {
                return;
            }

            if (message.Data.Type != AppTrainingSessionDialogType.ResumeOrRestartJustRide)
            {
                return;
            }

            if (message.Data.Action == CompAppDialogActionType.Resume)
            {
                ResumeAction();
            }

            if (message.Data.Action == CompAppDialogActionType.Restart)
            {
                StartOverAction();
            }
        }
    }
}
