using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Common.Views.ProgressSegmentView;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Challenge.Common
{
    /// <summary>
    /// Displays challenge progress as a bar.
    /// </summary>
    public class ChallengeProgressBarView : ProgressBarView
    {
        /// <summary>
        /// Sets the progress from the challenge.
        /// </summary>
        /// <param name="challenge">The challenge whose progress indicators will be shown.</param>
        public virtual void Set(ChallengeItem challenge) => Set<ProgressSegmentView>(challenge);

        /// <summary>
        /// Sets the progress from the challenge.
        /// </summary>
        /// <param name="challenge">The challenge whose progress indicators will be shown.</param>
        /// <param name="unitSystem">Information about the selected unit systems.</param>
        public virtual void Set(ChallengeItem challenge, UnitSystem unitSystem) => Set<ProgressSegmentView>(challenge);

        /// <summary>
        /// Creates one segment view per challenge segment and fills the finished ones; the returned
        /// list lets callers add labels per segment.
        /// </summary>
        protected List<T> Set<T>(ChallengeItem challenge) where T : UIRect, IProgressSegment
        {
            var segments = challenge.ChallengeSegments;
            var workoutCount = segments.Count;
            var finishedCount = segments.Count(x => x.Finished);

            var List = Set<T>(workoutCount, finishedCount);

            // Indexes segments by position, so the created list must not be longer than the
            // challenge's segment list.
            for (int i = 0; i < List.Count; i++)
            {
                var item = segments[i];
                // Non-progressable segments keep whatever value the base Set gave them; progress
                // is clamped so values above 1 or below 0 never overflow the bar.
                if (item.IsProgressable())
                    List[i].Value = Mathf.Clamp01(item.GetProgress());
            }

            NeedsLayoutChildren = true;

            return List;
        }
    }
}
