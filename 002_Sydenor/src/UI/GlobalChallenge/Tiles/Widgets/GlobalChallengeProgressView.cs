/*
 * Extends the stages progress view with global challenge stages, adding one icon per stage and a
 * relative position for each. An icon is either a numbered bundled sprite or the stage's badge
 * URL, and its size comes from a caller-supplied function indexed by stage.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Progress;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using Resources = UnityEngine.Resources;

namespace Sydenor.UI.GlobalChallenge.Tiles.Widgets
{
    public class GlobalChallengeProgressView : StagesProgressView
    {
        public void SetStages(List<GlobalChallengeStageData> stages, System.Func<int, Vector2> getStageIconSize, bool useSimpleIcon = false)
        {
            // A null or empty list returns early and keeps the stages already shown.
            if (stages.IsNullOrEmpty())
                return;
            
            ClearStages();

            var maxDistance = stages.Last().TargetMeters;
                
            for (var i = 0; i < stages.Count; i++)
            {
                var stageImage = UIRect.Create<UICachedImageView>(transform);
                stageImage.Color = Colors.Clear;
                stageImage.Loaded = () => stageImage.Color = Colors.White;
                var stageSize = getStageIconSize(i);

                if (useSimpleIcon)
                {
                    stageImage.Sprite = Resources.Load<Sprite>($"Images/Design3/GlobalChallenge/Stages/stage{i + 1}small");
                }
                else
                {
                    stageImage.Url = stages[i].BadgeUrl;
                }

                stageImage.Size = stageSize;
                stageImages.Add(stageImage);
                // Positions are fractions of the last stage's target. For example, targets 1000,
                // 2500 and 5000 give 0.2, 0.5 and 1.0.
                stagePositions.Add((float)(stages[i].TargetMeters / maxDistance));
            }
            
            NeedsLayoutChildren = true;
        }
    }
}
