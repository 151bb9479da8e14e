/*
 * Places one icon per stage along the progress bar at the fraction its unlock date covers of the
 * span from the first to the last unlock. Example: unlocks on days 0, 3 and 10 give positions 0,
 * 0.3 and 1. The stages are used in list order, so the first and last entries set the span.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Progress;
using Sydenor.Backend.LongTermChallenge.Model;
using PeldaRia.UI;
using PeldaRia.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.LongTermChallenge.Tiles.Widgets
{
    public class LongTermChallengeProgressView : StagesProgressView
    {
        public void SetStages(List<LongTermChallengeStageData> stages)
        {
            if (stages.IsNullOrEmpty())
            {
                return;
            }

            var firstUnlock = stages.FirstOrDefault()?.UnlockDate;
            var lastUnlock = stages.LastOrDefault()?.UnlockDate;
            // Missing list, any missing unlock date, or a last unlock not after the first (a
            // single stage gives zero) returns early, leaving previously built stage icons in
            // place.
            if (!firstUnlock.HasValue || !lastUnlock.HasValue || stages.Any(s => s?.UnlockDate == null))
            {
                return;
            }

            var totalSeconds = (lastUnlock.Value - firstUnlock.Value).TotalSeconds;

            if (totalSeconds <= 0)
            {
                return;
            }

            ClearStages();
            for (int i = 0; i < stages.Count; i++)
            {
                var image = UIRect.Create<UICachedImageView>(transform);
                // Each icon sprite is chosen by the stage's one-based position in the list.
                image.Sprite = Resources.Load<Sprite>($"Images/Design3/LongTermChallenge/Stages/stage-{i+1}");
                image.Size = new Vector2(24, 24);
                stageImages.Add(image);
                stagePositions.Add((float)((stages[i].UnlockDate.Value - firstUnlock.Value).TotalSeconds / totalSeconds));
            }
        }
    }
}
