/*
 * Shows an import-workout dialog with editable title and description fields and a plot of the
 * workout's segments. Awake fetches the current user, and Set passes that user's FTP and weight to
 * the plot along with the view model's name, description and segments. Initialize creates the
 * rows, SetPreferredSize adds their heights to the base dialog height, and LayoutChildren stacks
 * them in the same order below the title. Callers read the edited text back through WorkoutTitle
 * and WorkoutDescription.
 */
using System.Linq;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using Sydenor.Backend.Translation;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Dialogs.ImportWorkout
{
    public class ImportWorkoutDialog : Design3Dialog
    {
        private UILabel workoutTitleLabel;
        private UIInputField workoutTitleInput;
        private UILabel workoutDescriptionLabel;
        private UIInputField workoutDescriptionInput;
        private UILabel workoutProfileLabel;
        private WorkoutPlot graphImage;
        
        private IUserProfile user;
        
        /// <summary>
        /// This returns null until Initialize has created the input field.
        /// </summary>
        public string WorkoutTitle => workoutTitleInput == null ? null : workoutTitleInput.Text;

        public string WorkoutDescription => workoutDescriptionInput == null ? null : workoutDescriptionInput.Text;
        
        private const float DescriptionFieldHeight = 250;
        private const float GraphHeight = 150;
        private const float SmallSpacing = 8f;
        
        protected override void Awake()
        {
            base.Awake();
            
            // Set depends on this user for the plot, so it must run after Awake.
            user = Caliburn.Micro.IoC.Get<IUserProfileManager>().GetUser();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            SetTitle(I18n.Workout.Get("uploadWorkout"));
            
            workoutTitleLabel = LabelFactory.Design3.Create(transform, "workoutTitleLabel", LabelStyles.Text20Bold, Consts.Colors.Design3.Text.Default, I18n.Workout.Get("workoutTitle"));
            workoutTitleInput = InputFieldFactory.Design3.Create(transform, "workoutTitleInput", InputFieldStyles.CompactBold);
            
            workoutDescriptionLabel = LabelFactory.Design3.Create(transform, "workoutDescriptionLabel", LabelStyles.Text20Bold, Consts.Colors.Design3.Text.Default, I18n.Workout.Get("workoutDescription"));
            workoutDescriptionInput = InputFieldFactory.Design3.Create(transform, "workoutDescriptionInput", InputFieldStyles.CompactBold);
            // Word wrapping, top-left alignment and the newline-inserting multi-line mode turn
            // this field into a tall text area of DescriptionFieldHeight.
            workoutDescriptionInput.Label.EnableWordWrapping = true;
            workoutDescriptionInput.Label.Alignment = TextAnchor.UpperLeft;
            workoutDescriptionInput.Placeholder.Alignment = TextAnchor.UpperLeft;
            workoutDescriptionInput.InputFieldComponent.lineType = TMP_InputField.LineType.MultiLineNewline;
            workoutDescriptionInput.Height = DescriptionFieldHeight;
            
            workoutProfileLabel = LabelFactory.Design3.Create(transform, "workoutProfileLabel", LabelStyles.Text20Bold, Consts.Colors.Design3.Text.Default, I18n.Workout.Get("workoutProfile"));
            graphImage = UIRect.Create<WorkoutPlot>(transform, "graphImage");
        }
        
        public void Set(ImportWorkoutDialogViewModel workout)
        {
            workoutTitleInput.Text = workout.Name;
            workoutDescriptionInput.Text = workout.Description;
            
            // The plot is generated at 400 by 150 from the segments and the user's FTP and weight.
            // LayoutChildren later sizes the graph to the dialog width and GraphHeight.
            graphImage.Generate(workout.Segments,400,150,user.Ftp,user.Weight);
        }
        
        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            // Each group of terms mirrors a row placed by LayoutChildren: label, small gap, field,
            // then section gap. A row added there must be added here too. The graph is counted as
            // GraphHeight because LayoutChildren assigns it that height.
            Height += workoutTitleLabel.Height + SmallSpacing + 
                      workoutTitleInput.Height + VerticalSpacing +
                      workoutDescriptionLabel.Height + SmallSpacing + 
                      workoutDescriptionInput.Height + VerticalSpacing +
                      workoutProfileLabel.Height + SmallSpacing + 
                      GraphHeight + VerticalSpacing;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            workoutTitleLabel.TrimSize(Width - Insets.leftRight);
            // The first row is placed below the base dialog's title label, so base.LayoutChildren
            // must position that label first.
            workoutTitleLabel.Top = titleLabel.Bottom + VerticalSpacing;
            workoutTitleLabel.Left = Insets.left;

            workoutTitleInput.Width = Width - Insets.leftRight;
            workoutTitleInput.Top = workoutTitleLabel.Bottom + SmallSpacing;
            workoutTitleInput.Left = Insets.left;

            workoutDescriptionLabel.TrimSize(Width - Insets.leftRight);
            workoutDescriptionLabel.Top = workoutTitleInput.Bottom + VerticalSpacing;
            workoutDescriptionLabel.Left = Insets.left;
            
            workoutDescriptionInput.Width = Width - Insets.leftRight;
            workoutDescriptionInput.Top = workoutDescriptionLabel.Bottom + SmallSpacing;
            workoutDescriptionInput.Left = Insets.left;
            // This pins the text to the top of the multi-line field.
            workoutDescriptionInput.Label.Top = 0;
            
            // The caret is moved to the Text child's position only when both children are found by
            // name; if either is missing, the caret stays where it is.
            var caret = workoutDescriptionInput.TextArea.transform.Find("Caret") as RectTransform;
            if (caret != null)
            {
                var text = workoutDescriptionInput.TextArea.transform.Find("Text") as RectTransform;
                if (text != null)
                {
                    caret.position = text.position;
                }
            }
            
            workoutProfileLabel.TrimSize(Width - Insets.leftRight);
            workoutProfileLabel.Top = workoutDescriptionInput.Bottom + VerticalSpacing;
            workoutProfileLabel.Left = Insets.left;
            
            graphImage.Width = Width - Insets.leftRight;
            graphImage.Height = GraphHeight;
            graphImage.Left = Insets.left;
            // The graph sits below its label as the last row, matching the final term of
            // SetPreferredSize.
            graphImage.Top = workoutProfileLabel.Bottom + SmallSpacing;
        }
        
        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);
            
            var buttons = Buttons.Select(button => navigation.Add(button.ButtonComponent)).ToList();
            // The last dialog button is taken as the close button; LastOrDefault gives null when
            // there are no buttons.
            var closeButton = buttons.LastOrDefault();
            var titleInput = navigation.Add(workoutTitleInput.InputFieldComponent);
            var descriptionInput = navigation.Add(workoutDescriptionInput.InputFieldComponent);
            
            // Every dialog button leads up to the description field, and navigation runs from the
            // title to the description and then to the close button.
            buttons.ForEach(x => x.Up(descriptionInput));
            titleInput.Down(descriptionInput);
            descriptionInput.Up(titleInput).Down(closeButton);
        }
    }
}
