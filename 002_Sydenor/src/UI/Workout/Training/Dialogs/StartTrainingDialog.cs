/*
 * A dialog that asks the rider to start the workout, with a single start button carrying a ride
 * icon that calls StartAction.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class StartTrainingDialog : Design3Dialog
    {
        public Action StartAction { get; set; }
        
        /// <summary>
        /// The dialog's own background is clear, so the screen is dimmed only by the overlay
        /// colour.
        /// </summary>
        public override Color? CustomOverlayColor => Consts.Colors.Design3.Background.OverlayDialog;

        protected override void Initialize() {
            base.Initialize();
            
            BackgroundColor = Consts.Colors.Clear;
            
            SetTitle(I18n.Get("StartWorkoutDialogTitle"));

            var button = AddButton(I18n.Workout.Get("startWorkout"), action: () => StartAction?.Invoke());
            button.Icon = Resources.Load<Sprite>("Images/Design3/Dialogs/icon-ride-default");
            // The image is switched on so that the icon loaded just above is displayed.
            button.Image.Active = true;
        }
    }
}
