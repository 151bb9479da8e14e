using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Content;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Translation;
using static Sydenor.UI.Common.Consts.Colors.Design3.NonContextual;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    /// <summary>
    /// Tile for a staged, date-based challenge. Stage markers are evenly spaced children, and the
    /// pointer and tooltip follow the current stage.
    /// </summary>
    public class LongTermChallengeTile : Tile
    {
        private const string ProgressStageClassName = "progress-stage";
        private const string ProgressStagePrefixClassName = "stage-";

        private readonly Label titleLabel;
        private readonly Label participantCountLabel;
        private readonly Label endsInLabel;
        private readonly Button joinButton;
        private readonly RemoteImage image;
        private readonly VisualElement progressStages;
        private readonly VisualElement progressPointer;
        private readonly ProgressBar progressBar;
        private readonly VisualElement tooltip;
        private readonly Label tooltipLabel;
        private VisualElement activeStageElement;

        public LongTermChallengeTile(TileSizeType sizeType, LongTermChallengeViewModel data = null) : this(
            UitkTileAssets.GetLongTermChallengeTile(sizeType).CloneTree(), data)
        {
        }

        public LongTermChallengeTile(VisualElement root, LongTermChallengeViewModel data = null) : base(root)
        {
            titleLabel = root.AssertQ<Label>("TitleLabel");
            participantCountLabel = root.AssertQ("Attributes").AssertQ("Participants").AssertQ<Label>("Value");
            endsInLabel = root.AssertQ("Attributes").AssertQ("EndsIn").AssertQ<Label>("Value");
            joinButton = root.AssertQ<Button>("JoinButton");
            image = root.AssertQ<RemoteImage>("BackgroundImage");
            var progress = root.AssertQ("Progress");
            progressStages = progress.AssertQ("ProgressStages");
            progressPointer = progressStages.AssertQ("ProgressPointer");
            progressBar = progress.AssertQ<ProgressBar>();
            tooltip = progress.AssertQ("Tooltip");
            tooltipLabel = tooltip.AssertQ<Label>();
            // The tooltip's position depends on laid-out widths, so it is recomputed whenever the
            // label's geometry changes.
            tooltipLabel.RegisterCallback<GeometryChangedEvent>(_ => { PositionProgressTooltip(); });
            activeStageElement = null;
            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(LongTermChallengeViewModel data)
        {
            titleLabel.text = data.Data.Title.ToUpper();
            participantCountLabel.text = data.Data.RegisteredUsersCount.ToString();
            endsInLabel.text = GetChallengeStartOrEndText(data.Data);
            joinButton.SetDisplay(!data.Data.UserData.HasJoined && !data.Data.HasEnded());
            image.Url = data.Data.ImageUrl;
            tooltipLabel.text = GetChallengeProgressText(data.Data);
            ClickAction = () =>
            {
                ScreenSystem.Screens.Push(new LongTermChallengeDetailScreenAddress(data.Data.Id));
            };

            // Tags are added before the progress markers are built, and picking on all children is
            // turned off so clicks reach the tile's ClickAction.
            AddTags(data.Data);
            SetProgress(data);
            Root.DeactivateChildrenPicking();
            SetCaptionTag(data.CaptionTag);
        }

        private void AddTags(LongTermChallengeData data)
        {
            // Completion takes precedence: a rider who has finished gets only the Done tag, never
            // Joined as well.
            if (data.UserCompletedAllStages())
            {
                var doneTag = I18n.Get("DoneTag");
                var tagFontColor = (Color?)DarkInkBlue.Default;
                AddTag(doneTag, JonquilYellow.Default, tagFontColor, "Images/Design3/RouteDetail/icon-checkmark", DarkInkBlue.Default);
                
                return;
            }

            if (data.UserData.HasJoined)
            {
                var joinedTag = I18n.Get("JoinedTag");
                var tagFontColor = (Color?)DarkInkBlue.Default;
                AddTag(joinedTag, Eucalyptus.Default, tagFontColor, "Images/Design3/RouteDetail/icon-checkmark", DarkInkBlue.Default);
            }
        }


        /// <summary>
        /// Always clears the old markers and detaches the pointer first, so calling Set again never
        /// leaves a stale pointer under an old marker.
        /// </summary>
        private void SetProgress(LongTermChallengeViewModel data)
        {
            var stages = data.Data.Stages;
            progressStages.Clear();
            activeStageElement = null;
            progressPointer.RemoveFromHierarchy();
            if (stages == null || stages.Count == 0)
            {
                return;
            }

            var firstTimestamp = stages.First()?.UnlockDate;
            var lastTimestamp = stages.Last()?.UnlockDate;
            // Fewer than two usable unlock dates, or a span that is not positive, leaves the bar
            // without stage markers. The pointer also stays detached in these cases.
            if (firstTimestamp == null || lastTimestamp == null)
            {
                return;
            }

            var totalSeconds = (lastTimestamp.Value - firstTimestamp.Value).TotalSeconds;
            if (totalSeconds <= 0)
            {
                return;
            }

            for (var i = 0; i < stages.Count; i++)
            {
                var stageElement = new VisualElement { name = $"{ProgressStagePrefixClassName}{i}" };
                stageElement.AddToClassList(ProgressStageClassName);
                stageElement.AddToClassList($"{ProgressStagePrefixClassName}{i + 1}");
                progressStages.Add(stageElement);
            }

            var currentStageData = data.Data.GetCurrentStage();
            var currentStageIndex = stages.IndexOf(currentStageData);
            // Once the challenge has ended, or there is no current stage, no marker is treated as
            // active, and the tooltip and pointer are hidden in PositionProgressTooltip.
            activeStageElement = data.Data.HasEnded() || currentStageData == null ? null : progressStages[currentStageIndex];
            activeStageElement?.Add(progressPointer);

            // The bar is normalised to 0..1, so GetUserChallengeProgressValue is expected to
            // return a fraction.
            progressBar.highValue = 1;
            progressBar.value = data.Data.GetUserChallengeProgressValue();

            PositionProgressTooltip();
        }

        private void PositionProgressTooltip()
        {
            if (!tooltipLabel.IsLayouted())
            {
                return;
            }

            // Visibility is set before the layout values are used, so the tooltip is hidden
            // whenever there is no active stage.
            tooltip.SetVisible(activeStageElement != null);
            progressPointer.SetVisible(activeStageElement != null);
            if (activeStageElement == null)
            {
                return;
            }

            float containerWidth = tooltip.layout.width;
            float tooltipWidth = tooltipLabel.layout.width;
            // Uses the centre of the active marker, converted from the stage row into the tooltip
            // container's coordinates.
            float pointerX = progressStages.ChangeCoordinatesTo(tooltip, activeStageElement.layout.center).x;
            float newX = Mathf.Clamp(pointerX - tooltipWidth / 2, 0f, containerWidth - tooltipWidth);
            tooltipLabel.style.translate = new StyleTranslate(new Translate(newX, 0f));
        }

        private static string GetChallengeStartOrEndText(LongTermChallengeData challenge)
        {
            if (!challenge.HasStarted())
            {
                // Both dates are compared in UTC, so local-time values in StartDate and EndDate
                // still give the correct remaining span.
                return I18n.Get("ChallengeTileViewChallengeStartsInLabel", TimeTextHelper.Abbreviate(challenge.StartDate.ToUniversalTime() - DateTime.UtcNow));
            }
            
            if (!challenge.HasEnded())
            {
                return I18n.Get("ChallengeTileViewChallengeEndsInLabel", TimeTextHelper.Abbreviate(challenge.EndDate.ToUniversalTime() - DateTime.UtcNow));
            }

            return I18n.Get("ChallengeTileViewChallengeEndedLabel");
        }

        private static string GetChallengeProgressText(LongTermChallengeData challenge)
        {
            // The checks run in priority order: all stages done, then not yet started, then the
            // current stage done, and otherwise the 1-based number of the stage to ride now.
            var currentStage = challenge.GetCurrentStage();
            if (challenge.UserCompletedAllStages())
            {
                return I18n.Get("LongTermChallengeAllStagesCompleted");
            }
            if (currentStage == null)
            {
                return I18n.Get("LongTermChallengeNotStartedYet");
            }

            if (challenge.UserCompletedStage(currentStage.Id))
            {
                return I18n.Get("LongTermChallengeCurrentStageCompleted");
            }

            return I18n.Get("LongTermChallengeRideStageNow", challenge.Stages.IndexOf(currentStage) + 1);
        }
    }
}
