/*
 * Chooses how the detail tile labels a challenge's progress, then passes the challenge to the
 * detail bar for drawing. Combo challenges get wider bar spacing and no summary labels here. A
 * single progressable segment shows its own current, goal and suffix. Any other case shows an icon
 * with segment totals.
 */
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System.Linq;

namespace Sydenor.UI.Challenge.Common
{
    /// <summary>
    /// Displays challenge general progress on detail tile.
    /// </summary>
    public class ChallengeDetailProgressView : DetailProgressView
    {
        protected override ProgressBarView CreateProgressView(string goName) => UIRect.Create<DetailChallengeProgressBarView>(transform, goName);

        /// <summary>
        /// Relies on CreateProgressView having created a DetailChallengeProgressBarView; otherwise
        /// this cast gives null.
        /// </summary>
        private DetailChallengeProgressBarView DetailChallengeProgressBarView => ProgressBarView as DetailChallengeProgressBarView;
        
        /// <summary>
        /// Sets the progress from challenge item.
        /// </summary>
        /// <param name="challenge">The challenge whose progress indicators will be shown.</param>
        /// <param name="unitSystem">Information about the selected unit systems.</param>
        public void Set(ChallengeItem challenge, UnitSystem unitSystem)
        {
            if (challenge.IsCombo)
            {
                // In combo mode each bar segment carries its own labels, which is why no summary
                // labels are set here.
                DetailChallengeProgressBarView.Spacing = 48f;
                ShowIcon(false);
            }
            else if (challenge.ChallengeSegments.Count == 1 && challenge.ChallengeSegments[0].IsProgressable())
            {
                var item = challenge.ChallengeSegments[0];
                ShowIcon(false);
                // The unit system decides the values and suffix, so the same segment can show
                // different units.
                var (current, goal, suffix) = item.GetProgressParts(unitSystem);
                SetLabels(current, goal, suffix);
            }
            else
            {
                ShowIcon(true);
                // Passes the total and finished segment counts. For example, four segments with
                // one finished gives SetLabels(4, 1).
                SetLabels(challenge.ChallengeSegments.Count, challenge.ChallengeSegments.Count(x => x.Finished));
            }
            
            DetailChallengeProgressBarView.Set(challenge, unitSystem);
            
            // Requests a new layout because the icon visibility and label text may have changed
            // size.
            NeedsLayoutChildren = true;
        }
    }
}
