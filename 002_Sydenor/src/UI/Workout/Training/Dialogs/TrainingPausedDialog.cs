/*
 * A pause dialog with an exit button and a resume button that forward to the ExitAction and
 * ResumeAction callbacks. CreateButton is overridden so that only the resume button gets a play
 * icon, an icon-right-of-text layout and the accent extra-large style.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class TrainingPausedDialog : Design3Dialog
    {
        private const string PlayIconPath = "Images/Workouts/Icons/icon-play";

        /// <summary>
        /// The actions are kept in fields so that CreateButton can recognise the resume action by
        /// reference.
        /// </summary>
        private DialogAction exitAction;
        private DialogAction resumeAction;

        public Action ExitAction { get; set; }
        public Action ResumeAction { get; set; }
        
        protected override void Initialize() {
            base.Initialize();
            
            SetTitle(I18n.Workout.Get("workoutPaused").ToUpper());
            SetMessage(I18n.Workout.Get("workoutPausedDescription"));
            
            // Both actions are assigned before either AddButton call, so resumeAction is already
            // set when the buttons are built.
            exitAction = new DialogAction(I18n.Workout.Get("exitWorkout"), DialogActionStyle.Cancel, () => ExitAction?.Invoke(), "exitWorkout");
            resumeAction = new DialogAction(I18n.Workout.Get("resume"), DialogActionStyle.Default, () => ResumeAction?.Invoke(), "resumeWorkout");
            
            AddButton(exitAction);
            AddButton(resumeAction);
        }

        protected override SimpleButton CreateButton(DialogAction action) {
            var button = base.CreateButton(action);
            
            if (action == resumeAction) {
                button.Icon = Resources.Load<Sprite>(PlayIconPath);
                button.Image.Active = true;
                
                var layout = new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText);
                ButtonFactory.Design3.Style(button, ButtonStyles.Accent.XLarge.With(null, null, layout, null, null, null, 24.0f, null, null));
                // The preferred size is measured again after the restyle, so the button fits its
                // new style and layout.
                button.SetPreferredSize();
            }
            
            return button;
        }
    }
}
