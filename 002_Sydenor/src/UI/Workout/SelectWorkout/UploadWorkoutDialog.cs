/*
 * Dialog that collects a title and description for a workout upload and shows the workout's power
 * profile. Awake fetches the current user profile, Initialize builds the labels, the two input
 * fields and the plot, and Set then fills them from a WorkoutDetail, so Set needs both to have run
 * first. SetPreferredSize and LayoutChildren stack the same six elements in the same order under
 * the dialog title. UpdateNavigation links the two inputs with the dialog's buttons for
 * directional navigation.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class UploadWorkoutDialog : Design3Dialog
    {
        /// <summary>
        /// Fixed height of the multi-line description box. Initialize assigns it to the input, and
        /// SetPreferredSize reads it back through the input's Height.
        /// </summary>
        private const float DescriptionFieldHeight = 250;
        private const float GraphHeight = 150;
        /// <summary>
        /// Gap between each caption label and the control below it. VerticalSpacing from the base
        /// dialog separates one label and control pair from the next.
        /// </summary>
        private const float SmallSpacing = 8;

        private UILabel workoutTitleLabel;
        private UIInputField workoutTitleInput;

        private UILabel workoutDescriptionLabel;
        private UIInputField workoutDescriptionInput;

        private UILabel workoutProfileLabel;
        private WorkoutPlot graphImage;

        /// <summary>
        /// Read once in Awake. Set dereferences it for FTP and weight when building the plot, so
        /// Awake must have run before Set.
        /// </summary>
        private IUserProfile user;

        /// <summary>
        /// Both properties return null until Initialize has created the input fields, so reading
        /// them early gives null rather than an exception.
        /// </summary>
        public string WorkoutTitle => workoutTitleInput == null ? null : workoutTitleInput.Text;
        public string WorkoutDescription => workoutDescriptionInput == null ? null : workoutDescriptionInput.Text;

        protected override void Awake()
        {
            base.Awake();
            user = IoC.Get<IUserProfileManager>().GetUser();
        }

        protected override void Initialize()
        {
            base.Initialize();
            SetTitle(I18n.Workout.Get("uploadWorkout"));

            workoutTitleLabel = LabelFactory.Design3.Create(transform, "workoutTitleLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.Workout.Get("workoutTitle"));
            workoutTitleInput = InputFieldFactory.Design3.Create(transform, "workoutTitleInput", InputFieldStyles.CompactBold);

            workoutDescriptionLabel = LabelFactory.Design3.Create(transform, "workoutDescriptionLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.Workout.Get("workoutDescription"));
            workoutDescriptionInput = InputFieldFactory.Design3.Create(transform, "workoutDescriptionInput", InputFieldStyles.CompactBold);
            // Turns the description field into a multi-line box. Wrapped text and the placeholder
            // are anchored top-left, Enter inserts a newline, and the height is fixed.
            workoutDescriptionInput.Label.EnableWordWrapping = true;
            workoutDescriptionInput.Label.Alignment = TextAnchor.UpperLeft;
            workoutDescriptionInput.Placeholder.Alignment = TextAnchor.UpperLeft;
            workoutDescriptionInput.InputFieldComponent.lineType = TMP_InputField.LineType.MultiLineNewline;
            workoutDescriptionInput.Height = DescriptionFieldHeight;

            workoutProfileLabel = LabelFactory.Design3.Create(transform, "workoutProfileLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default, I18n.Workout.Get("workoutProfile"));
            graphImage = UIRect.Create<WorkoutPlot>(transform, "graphImage");
        }

        public void Set(WorkoutDetail workout)
        {
            workoutTitleInput.Text = workout.Name;
            workoutDescriptionInput.Text = workout.Description;
            // Plots the interval list against the user's FTP and weight. The plot's size on screen
            // is set separately, by LayoutChildren.
            graphImage.Generate(workout.Intervals, 400, 150, user.Ftp, user.Weight);
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            // Adds a label, a gap, a control and VerticalSpacing for each section to the base
            // height. For example, the graph section adds label height + 8 + 150 +
            // VerticalSpacing. This sum must stay in step with the stacking in LayoutChildren, or
            // the dialog height will not match the laid-out content.
            Height += workoutTitleLabel.Height + SmallSpacing + workoutTitleInput.Height + VerticalSpacing
                + workoutDescriptionLabel.Height + SmallSpacing + workoutDescriptionInput.Height + VerticalSpacing
                + workoutProfileLabel.Height + SmallSpacing + GraphHeight + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each element spans the width inside the left and right insets and sits below the
            // previous one, starting under the dialog's own title label.
            workoutTitleLabel.TrimSize(Width - Insets.leftRight);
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
            // Pins the text to the top of the box, then moves the caret onto the text's position
            // so it lines up with the top-left aligned text. If either child is not found, the
            // caret is left where it is.
            workoutDescriptionInput.Label.Top = 0f;
            var caret = workoutDescriptionInput.TextArea.transform.Find("Caret") as RectTransform;
            if (caret != null)
            {
                var text = workoutDescriptionInput.TextArea.transform.Find("Text") as RectTransform;
                if (text != null)
                {
                    caret.transform.position = text.transform.position;
                }
            }

            workoutProfileLabel.TrimSize(Width - Insets.leftRight);
            workoutProfileLabel.Top = workoutDescriptionInput.Bottom + VerticalSpacing;
            workoutProfileLabel.Left = Insets.left;

            graphImage.Width = Width - Insets.leftRight;
            graphImage.Height = GraphHeight;
            graphImage.Left = Insets.left;
            graphImage.Top = workoutProfileLabel.Bottom + SmallSpacing;
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);

            // Registers every dialog button. The last one becomes the target when moving down from
            // the description.
            var buttonNodes = Buttons.Select(button => navigation.Add(button.ButtonComponent)).ToList();
            // LastOrDefault gives null when the dialog has no buttons.
            var footerNode = buttonNodes.LastOrDefault();

            var titleNode = navigation.Add(workoutTitleInput.InputFieldComponent);
            var descriptionInput = navigation.Add(workoutDescriptionInput.InputFieldComponent);

            // Moving up from any button goes to the description field, and the title sits above
            // the description. This gives a vertical chain from title to description to the last
            // button.
            buttonNodes.ForEach(x => x.Up(descriptionInput));

            titleNode.Down(descriptionInput);
            descriptionInput.Up(titleNode).Down(footerNode);
        }
    }
}
