using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Tiles.Widgets
{
    /// <summary>
    /// Shows user progress on widget tile.
    /// If user hasn't joined shows overall progress with lines indicating the stages.
    /// If user joined he can see current progress as a number and in progress bar. Also, he can see current stage with its start and end distance.
    /// </summary>
    public class GlobalChallengeTileProgressView : UIRect
    {
        private UICachedRawImageView currentStageImage;
        private UILabel stageBeginningLabel;
        private UILabel stageEndLabel;

        private GlobalChallengeProgressView progressView;
        
        protected override void Initialize()
        {
            base.Initialize();

            progressView = Create<GlobalChallengeProgressView>(transform); 
            progressView.name = "progressView";
            
            currentStageImage = Create<UICachedRawImageView>(transform);
            currentStageImage.Size = new Vector2(48, 48);

            stageBeginningLabel = LabelFactory.Design3.Create(transform, "stageBeginningLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Subtle);
            stageEndLabel = LabelFactory.Design3.Create(transform, "stageEndLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Subtle);
        }

        /// <summary>
        /// Sets all stages. Used to show little lines on progress bar to show how much stages are there.
        /// </summary>
        public void SetStages(System.Collections.Generic.List<GlobalChallengeStageData> stages)
        {
            // Every stage icon in the tile's progress bar gets the same 24x24 size, whatever its
            // index.
            progressView.SetStages(stages, GetStageIconSize, true);
        }

        private Vector2 GetStageIconSize(int index)
        {
            return new Vector2(24, 24);
        }

        /// <summary>
        /// Fills all widget labels with proper values.
        /// </summary>
        /// <param name="challenge">Challenge which data will be shown.</param>
        /// <param name="unitSystem">Unit system used to format distances.</param>
        public void Set(GlobalChallengeViewModel challenge, UnitSystem unitSystem)
        {
            if (challenge.Joined)
            {
                // Joined users see one stage's range instead of the overall bar, so the stage
                // marker lines are cleared first.
                progressView.ClearStages();

                if (challenge.Finished)
                {
                    SetFullProgress(challenge);
                }
                else
                {
                    currentStageImage.Active = true;
                    stageBeginningLabel.Active = true;
                    stageEndLabel.Active = true;

                    // If no stage is Active, the last stage is used, so a joined but unfinished
                    // user still sees a range. With no stages at all it stays null and
                    // SetStageProgress returns early.
                    var activeStage = challenge.Stages.FirstOrDefault(s => s.State == GlobalChallengeStageState.Active);
                    if (activeStage == null && challenge.Stages.Count > 0)
                    {
                        activeStage = challenge.Stages.Last();
                    }

                    SetStageProgress(challenge, activeStage, unitSystem);
                }
            }
            else
            {
                SetFullProgress(challenge);
            }

            // The distance text always shows total meters, even when the bar shows only the
            // current stage's fraction.
            var currentProgressText = challenge.CurrentMeters.FormatDistance(unitSystem);
            progressView.SetProgressText(currentProgressText);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sets progress as a full bar. Used when user hasn't joined challenge or has finished it.
        /// </summary>
        private void SetFullProgress(GlobalChallengeViewModel challenge)
        {
            currentStageImage.Active = false;
            stageBeginningLabel.Active = false;
            stageEndLabel.Active = false;

            // The fraction is total meters over the last stage's target. For 30000 of 120000
            // meters the bar is at 0.25.
            progressView.Value = (float)(challenge.CurrentMeters / challenge.Stages.Last().TargetMeters);
        }

        /// <summary>
        /// Sets progress within the current stage. Used when user has joined challenge and hasn't finished it.
        /// </summary>
        private void SetStageProgress(GlobalChallengeViewModel challenge, GlobalChallengeStageData currentStage, UnitSystem unitSystem)
        {
            if (currentStage == null)
            {
                return;
            }

            // IndexOf gives -1 if the stage isn't in the list. It is clamped to 0, so that case is
            // treated as the first stage.
            var currentStageOrderNumber = challenge.Stages.ToList().IndexOf(currentStage);
            currentStageOrderNumber = Mathf.Max(currentStageOrderNumber, 0);

            var beginningSectionDistance = 0f;

            if (currentStageOrderNumber == 0)
            {
                stageBeginningLabel.Text = 0d.FormatDistance(unitSystem);
            }
            else
            {
                stageBeginningLabel.Text = challenge.Stages[currentStageOrderNumber - 1].TargetMeters.FormatDistance(unitSystem);
                beginningSectionDistance = (float)challenge.Stages[currentStageOrderNumber-1].TargetMeters;
            }

            stageEndLabel.Text = currentStage.TargetMeters.FormatDistance(unitSystem);
            currentStageImage.Url = currentStage.BadgeUrl;
            
            // The bar shows progress within the current stage only. With a previous target of
            // 40000, a current target of 100000 and 70000 ridden, the value is 30000 / 60000 =
            // 0.5.
            progressView.Value =(float)((challenge.CurrentMeters - beginningSectionDistance) / (currentStage.TargetMeters - beginningSectionDistance));
        }
        
        public void TrimHeight()
        {
            progressView.SetPreferredHeight(8);
            // Adds 8 below the bar, matching the Bottom = Height - 8 used in LayoutChildren.
            Height = progressView.Height + 8;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            progressView.Bottom = Height - 8;

            // The stage image's Active flag decides between the stage layout and the full-width
            // bar, so it must stay in step with both labels.
            if (currentStageImage.Active)
            {
                stageBeginningLabel.TrimSize();
                stageEndLabel.TrimSize();

                // The bar gets the width left after the badge, both labels and three 20-unit gaps
                // (60).
                progressView.Width = Width - (stageBeginningLabel.Width + stageEndLabel.Width + currentStageImage.Width + 60);

                currentStageImage.Left = 0;
                currentStageImage.CenterY = progressView.ProgressCenterY;

                stageBeginningLabel.Left = currentStageImage.Right + 20;
                stageBeginningLabel.CenterY = progressView.ProgressCenterY;

                // Order matters: the bar's Left depends on the beginning label, and the end
                // label's Left depends on the bar's Right.
                progressView.Left = stageBeginningLabel.Right + 20;

                stageEndLabel.Left = progressView.Right + 20;
                stageEndLabel.CenterY = progressView.ProgressCenterY;

            }
            else
            {
                progressView.Width = Width;
                progressView.Left = 0;
            }

            progressView.NeedsLayoutChildren = true;
        }
    }
}
