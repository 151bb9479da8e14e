using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.GlobalChallenge.Content;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using static Sydenor.UI.Common.Consts.Colors.Design3.NonContextual;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    /// <summary>
    /// Tile for a community distance challenge. Shows the rider's own contribution while joined and
    /// unfinished, otherwise overall progress across all stages with one marker per stage.
    /// </summary>
    public class GlobalChallengeTile : Tile
    {
        private const string ProgressStageClassName = "progress-stage";
        private const string ProgressStagePrefixClassName = "stage-";

        private readonly RemoteImage backgroundImage;
        private readonly RemoteImage logo;

        private readonly Label participantsLabel;
        private readonly Label timeLabel;

        private readonly VisualElement userProgress;
        private readonly RemoteImage userProgressAvatar;
        private readonly Label userProgressDoneLabel;
        private readonly Label userProgressGoalLabel;

        private readonly Button joinButton;
        private readonly Button resultsButton;

        private readonly VisualElement globalProgress;
        private readonly ProgressBar globalProgressBar;
        private readonly VisualElement globalProgressStages;
        private readonly VisualElement globalProgressPointer;
        private readonly Label globalProgressTooltipLabel;

        private readonly VisualElement stageProgress;
        private readonly RemoteImage stageProgressImage;
        private readonly ProgressBar stageProgressProgressBar;
        private readonly Label stageProgressLeftLabel;
        private readonly Label stageProgressRightLabel;
        private readonly VisualElement stageProgressTooltip;
        private readonly Label stageProgressTooltipLabel;

        public GlobalChallengeTile(TileSizeType sizeType, GlobalChallengeViewModel data = null) : this(
            UitkTileAssets.GetGlobalChallengeTile(sizeType).CloneTree(), data)
        {
        }

        /// <summary>
        /// Every child element is looked up with AssertQ, so the template must contain each named
        /// element. When data is null, Set is left for the caller to do later.
        /// </summary>
        public GlobalChallengeTile(VisualElement root, GlobalChallengeViewModel data = null) : base(root)
        {
            backgroundImage = root.AssertQ<RemoteImage>("BackgroundImage");
            logo = root.AssertQ<RemoteImage>("LogoImage");

            var bottomLine = root.AssertQ("BottomLine");
            participantsLabel = bottomLine.AssertQ("Participants").AssertQ<Label>("Label");
            timeLabel = bottomLine.AssertQ("Time").AssertQ<Label>("Label");

            userProgress = root.AssertQ("UserProgress");
            userProgressAvatar = userProgress.AssertQ<RemoteImage>("AvatarImage");
            userProgressDoneLabel = userProgress.AssertQ<Label>("DoneLabel");
            userProgressGoalLabel = userProgress.AssertQ<Label>("GoalLabel");

            joinButton = root.AssertQ<Button>("JoinButton");
            resultsButton = root.AssertQ<Button>("ResultsButton");

            globalProgress = root.AssertQ("GlobalProgress");
            globalProgressBar = globalProgress.AssertQ<ProgressBar>("ProgressBar");
            globalProgressStages = globalProgress.AssertQ("ProgressStages");
            globalProgressPointer = globalProgress.AssertQ("ProgressPointer");
            globalProgressTooltipLabel = globalProgress.AssertQ<Label>("TooltipLabel");

            stageProgress = root.AssertQ("StageProgress");
            stageProgressImage = stageProgress.AssertQ<RemoteImage>("StageImage");
            stageProgressProgressBar = stageProgress.AssertQ<ProgressBar>("ProgressBar");
            stageProgressLeftLabel = stageProgress.AssertQ<Label>("LeftLabel");
            stageProgressRightLabel = stageProgress.AssertQ<Label>("RightLabel");
            stageProgressTooltip = stageProgress.AssertQ("ProgressPointer");
            stageProgressTooltipLabel = stageProgressTooltip.AssertQ<Label>();

            // Layout width isn't known until geometry is resolved, so the tooltip is positioned
            // again each time the label's size changes.
            globalProgressTooltipLabel.RegisterCallback<GeometryChangedEvent>(_ => { PositionGlobalProgressTooltip(); });
            if (data != null)
            {
                Set(data);
            }
        }

        /// <summary>
        /// Can be called again on the same tile. The stage markers are cleared and rebuilt each
        /// time, and ClickAction is replaced.
        /// </summary>
        public void Set(GlobalChallengeViewModel data)
        {
            backgroundImage.Url = data.ImageUrl;
            logo.Url = data.LogoUrl;
            participantsLabel.text = data.RegisteredUsersCount.ToString();
            timeLabel.text = "";

            joinButton.SetDisplay(!data.Joined && !data.Finished);
            resultsButton.SetDisplay(data.Finished);

            // The profile lookup below runs only while the contribution block is shown, that is,
            // only when the rider has joined and the challenge is not finished.
            userProgress.SetDisplay(data.Joined && !data.Finished);
            if (userProgress.GetDisplay())
            {
                var profileManager = IoC.Get<IUserProfileManager>();
                userProgressAvatar.Url = profileManager.GetUser().ProfileImageUrl;
                // Only the number part of the distance is kept here. The goal label below carries
                // the unit, giving a line like "12 / 40 km".
                userProgressDoneLabel.text = Units.FormatDistanceParts(data.CurrentStageUserContributedMeters, this.UnitSystem, 0)[0];
                userProgressGoalLabel.text =
                    " / " + string.Join(" ",
                        Units.FormatDistanceParts(data.MetersPerTierToQualify, this.UnitSystem, 0));
            }

            SetProgress(data);
            ClickAction = () => { ScreenSystem.Screens.Push(AddressRegistry.DetailAddress.GlobalChallenge.Page); };

            AddTags(data);
            SetProgress(data);
            this.Root.DeactivateChildrenPicking();
        }

        private void AddTags(GlobalChallengeViewModel data)
        {
            if (data.Joined)
            {
                var joinedTag = I18n.Get("JoinedTag");
                var tagFontColor = (Color?)DarkInkBlue.Default;
                AddTag(joinedTag, Eucalyptus.Default, tagFontColor, "Images/Design3/RouteDetail/icon-checkmark", DarkInkBlue.Default);
            }

            if (data.Finished)
            {
                var doneTag = I18n.Get("DoneTag");
                var tagFontColor = (Color?)DarkInkBlue.Default;
                AddTag(doneTag, JonquilYellow.Default, tagFontColor, "Images/Design3/RouteDetail/icon-checkmark", DarkInkBlue.Default);
            }
        }

        /// <summary>
        /// Joined and unfinished shows progress within the active stage only. Every other case,
        /// including not joined and finished, shows the bar for the whole challenge.
        /// </summary>
        private void SetProgress(GlobalChallengeViewModel data)
        {
            globalProgressStages.Clear();
            if (data.Joined && !data.Finished)
            {
                globalProgress.SetDisplay(false);
                stageProgress.SetDisplay(true);
                // Only the first Active stage counts. If there is none, the stage block stays
                // visible but keeps its previous values.
                var currentStage = data.Stages.FirstOrDefault(s => s.State == GlobalChallengeStageState.Active);
                if (currentStage == null)
                {
                    Log.Warn("Global challenge tile: there is no current stage for GCH and the challenge is not finished!");
                    return;
                }

                // The stage's start is the previous stage's target, or 0 for the first stage.
                // IndexOf(...) - 1 gives -1 there, and ElementAtOrDefault returns null for it.
                var stageInitialMeters = data.Stages.ElementAtOrDefault(data.Stages.IndexOf(currentStage) - 1)?.TargetMeters ?? 0;
                var stageTargetMeters = currentStage.TargetMeters;
                // Progress is measured within the stage window. For example, with the previous
                // target at 1000 m, this target at 3000 m and 2500 m ridden:
                // (2500-1000)/(3000-1000) = 0.75, which places the tooltip at 75%. Clamp01 keeps
                // the value inside 0..1 when the distance is outside the window.
                var progress = Mathf.Clamp01((float)(data.CurrentMeters - stageInitialMeters) / (float)(stageTargetMeters - stageInitialMeters));
                stageProgressImage.Url = currentStage.BadgeUrl;
                stageProgressProgressBar.value = progress;
                stageProgressLeftLabel.text = Units.FormatDistance(stageInitialMeters, this.UnitSystem);
                stageProgressRightLabel.text = Units.FormatDistance(stageTargetMeters, this.UnitSystem);
                stageProgressTooltip.style.left = Length.Percent(progress * 100f);
                stageProgressTooltipLabel.text = Units.FormatDistance(data.CurrentMeters, this.UnitSystem);
            }
            else
            {
                globalProgress.SetDisplay(true);
                stageProgress.SetDisplay(false);
                // Uses the last stage's target as the whole challenge length, so Stages must be
                // non-empty and in ascending target order.
                var totalMeters = data.Stages.Last().TargetMeters;
                // The cast to float happens after the division. With 5000 m ridden of 20000 m this
                // gives 0.25, but only because of the operand types of CurrentMeters and
                // TargetMeters.
                var progress = Mathf.Clamp01((float)(data.CurrentMeters / totalMeters));
                globalProgressBar.value = progress;
                globalProgressPointer.style.left = Length.Percent(progress * 100f);
                // Called here as well as from the geometry callback, so a tile that is already
                // laid out repositions without waiting for a size change.
                PositionGlobalProgressTooltip();
                globalProgressTooltipLabel.text = Units.FormatDistance(data.CurrentMeters, this.UnitSystem);
                for (var i = 0; i < data.Stages.Count; i++)
                {
                    var currentStage = data.Stages[i];
                    // The name uses a 0-based index and the class a 1-based one, so stage 0 gets
                    // the class "stage-1". USS rules target the class.
                    var stageElement = new VisualElement { name = $"{ProgressStagePrefixClassName}{i}" };
                    stageElement.AddToClassList(ProgressStageClassName);
                    stageElement.AddToClassList($"{ProgressStagePrefixClassName}{i + 1}");

                    // Each marker sits at its stage's share of the whole length. For example, a
                    // 10000 m stage in a 40000 m challenge lands at 25%.
                    float stageProgress = Mathf.Clamp01((float)(currentStage.TargetMeters / totalMeters));
                    stageElement.style.left = Length.Percent(stageProgress * 100f);
                    globalProgressStages.Add(stageElement);
                }
            }
        }

        /// <summary>
        /// Centres the tooltip over the pointer, clamped so it stays inside its parent. For
        /// example, a pointer at x=5 with a tooltip 60 wide yields 0 rather than -25.
        /// </summary>
        private void PositionGlobalProgressTooltip()
        {
            if (!globalProgressTooltipLabel.IsLayouted())
            {
                return;
            }

            float tooltipWidth = globalProgressTooltipLabel.layout.width;
            float parentWidth = globalProgressTooltipLabel.parent.layout.width;
            // The pointer's rect is converted into the tooltip parent's space because the two
            // elements may sit under different parents.
            float pointerX = globalProgressPointer.parent.ChangeCoordinatesTo(globalProgressTooltipLabel.parent, globalProgressPointer.layout).xMin;
            float newX = Mathf.Clamp(pointerX - tooltipWidth / 2, 0f, parentWidth - tooltipWidth);

            globalProgressTooltipLabel.style.translate = new StyleTranslate(new Translate(newX, 0f));
        }
        
    }
}
