/*
 * An info tile that adds an experience points view below the inherited title, pinned to the
 * bottom-left at the same insets. SetExperience updates the value and requests layout, so the
 * trimmed size and position follow the new text.
 */
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.Info
{
    public class ExperienceInfoView : BaseInfoView
    {
        private ExperienceView experienceView;

        protected override void Initialize()
        {
            base.Initialize();

            experienceView = UIRect.Create<ExperienceView>(transform);
            experienceView.SetStyle(PointsViewBase.StyleType.Normal);
            experienceView.SetIconLocation(PointsViewBase.IconLocation.Left);
        }

        public void SetExperience(int experience)
        {
            experienceView.Set(experience);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The view is trimmed before it is placed, because setting Bottom depends on its
            // current height.
            experienceView.TrimSize();
            experienceView.Left = HorizontalInset;
            experienceView.Bottom = Height - VerticalInset;
        }
    }
}
