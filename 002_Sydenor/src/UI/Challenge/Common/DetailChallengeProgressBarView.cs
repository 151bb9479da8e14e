using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Views.ProgressSegmentView;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Utils;

namespace Sydenor.UI.Challenge.Common
{
    /// <summary>
    /// Displays challenge progress on detail page.
    /// </summary>
    public class DetailChallengeProgressBarView : ChallengeProgressBarView
    {
        /// <summary>
        /// Sets the progress from the challenge.
        /// </summary>
        /// <param name="challenge">The challenge whose progress indicators will be shown.</param>
        /// <param name="unitSystem">Information about the selected unit systems.</param>
        public override void Set(ChallengeItem challenge, UnitSystem unitSystem)
        {
            // Combo segments each get a labelled view showing current, goal and unit; other
            // challenges use plain segments.
            if (challenge.IsCombo)
            {
                var progressSegmentViews = Set<ProgressSegmentWithLabelView>(challenge);
                for (int i = 0; i < progressSegmentViews.Count; i++)
                {
                    // Labels are matched by index, so the view list and segment list must stay the
                    // same length and order.
                    var (current, goal, suffix) = challenge.ChallengeSegments[i].GetProgressParts(unitSystem);
                    progressSegmentViews[i].SetLabels(current, goal, suffix);
                }
            }
            else
            {
                Set<ProgressSegmentView>(challenge);
            }
        }

    }
}
