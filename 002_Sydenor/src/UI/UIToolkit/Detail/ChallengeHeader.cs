/*
 * Fills a challenge detail header from a header container: status tags, time texts, title, badge
 * with an optional reward image, stat rows and a progress area. The constructor registers Set with
 * the base class as the callback for DetailPageHeaderContainer<ChallengeHeaderViewModel>, so Set
 * runs on the first load and on every later reload. Set clears the generated tags and progress
 * items before rebuilding them, so repeated reloads do not stack elements. SetProgressView builds
 * the progress area from the challenge's segments, as bars with labels, as one bar, or as a row of
 * boxes.
 */
using System;
using System.Linq;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Challenge.Content;
using static Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class ChallengeHeader : DetailContainerScript
    {
        private readonly VisualElement tags;
        private readonly VisualTreeAsset tagAsset;

        private readonly VisualElement progressView;
        private readonly VisualTreeAsset progressLabelAsset;

        private readonly VisualElement badgeRewardContainer;
        private readonly RemoteImage badge;
        private readonly RemoteImage reward;
        private readonly Label rewardText;

        private readonly Label topText;
        private readonly Label exactTimeLabel;
        private readonly Label title;
        private readonly VisualElement joinedRiders;
        private readonly VisualElement segmentCount;
        private readonly VisualElement experience;
        private readonly VisualElement coins;
        private readonly Label ridersLabel;
        private readonly Label segmentLabel;
        private readonly Label experienceLabel;
        private readonly Label coinsLabel;

        /// <summary>
        /// Chains to the other constructor first, so the Set callback is registered before
        /// InitContainer hands over the container. The base class looks that callback up by the
        /// container's exact runtime type.
        /// </summary>
        public ChallengeHeader(VisualElement root, DetailPageHeaderContainer<ChallengeHeaderViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public ChallengeHeader(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageHeaderContainer<ChallengeHeaderViewModel>>(Set);

            tags = root.AssertQ("Tags");
            // The first child of Tags is read as the template for each TileTag. The placeholder
            // children are then cleared, so only tags built in Set remain.
            tagAsset = tags[0].GetTemplate();
            tags.Clear();

            progressView = root.AssertQ("ProgressView");
            progressLabelAsset = progressView[0].GetTemplate();
            progressView.Clear();

            badgeRewardContainer = root.AssertQ("BadgeRewardContainer");
            badge = badgeRewardContainer.AssertQ<RemoteImage>("Badge");
            reward = badgeRewardContainer.AssertQ<RemoteImage>("Reward");
            rewardText = reward.AssertQ<Label>("RewardText");

            topText = root.AssertQ<Label>("TopText");
            exactTimeLabel = root.AssertQ<Label>("ExactTimeLabel");
            title = root.AssertQ<Label>("Title");
            joinedRiders = root.AssertQ("JoinedRiders");
            segmentCount = root.AssertQ("SegmentCount");
            experience = root.AssertQ("Experience");
            coins = root.AssertQ("Coins");
            // Each stat row holds its label as an unnamed descendant. Set hides or shows the row
            // element and only writes text into the label.
            ridersLabel = joinedRiders.AssertQ<Label>();
            segmentLabel = segmentCount.AssertQ<Label>();
            experienceLabel = experience.AssertQ<Label>();
            coinsLabel = coins.AssertQ<Label>();
        }

        private void Set(DetailPageHeaderContainer<ChallengeHeaderViewModel> container)
        {
            var data = container.Data;
            ClearContainers();

            // The tag strip is hidden unless at least one of the two tags below is added.
            tags.SetDisplay(data.Data.IsCompleted || data.Data.IsSigned);

            if (data.Data.IsCompleted)
            {
                tags.Add(new TileTag(tagAsset.CloneTree(),
                        I18n.Get("DoneTag"),
                        Design3.NonContextual.JonquilYellow.Default,
                        Design3.Text.OnColor,
                        "Images/Design3/RouteDetail/icon-yes-bold",
                        Design3.Icon.OnColor)
                    .Root);
            }

            if (data.Data.IsSigned)
            {
                tags.Add(new TileTag(tagAsset.CloneTree(),
                        I18n.Get("JoinedTag"),
                        Design3.NonContextual.Eucalyptus.Default,
                        Design3.Text.OnColor,
                        "Images/Design3/RouteDetail/icon-yes-bold",
                        Design3.Icon.OnColor)
                    .Root);
            }

            topText.text = ChallengeTimeHelper.GetChallengeTimeStatusText(data.Data, true);
            exactTimeLabel.text = ChallengeTimeHelper.GetChallengeExactTimeText(data.Data);
            title.text = data.Data.Title.ToUpper();

            badge.Url = data.Data.LogoUrl;

            // The reward image and its layout classes are set up only when the challenge has a
            // reward preview.
            if (data.Data.PartRewardsPreview != null)
            {
                reward.Url = data.Data.PartRewardsPreview.ImageUrl;
                rewardText.text = I18n.Get("AchievementDetailRewardTitle");
                badgeRewardContainer.AddToClassList("show-reward");
                badge.AddToClassList("reward");
                reward.SetDisplay(true);
            }

            var challengeFormatter = new ChallengeFormatter(data.Data);

            joinedRiders.SetDisplay(challengeFormatter.JoinedRiders.ShouldShow);
            ridersLabel.text = challengeFormatter.JoinedRiders.GetFormattedValue();

            // The segment count is shown only if the formatter allows it and no segment is
            // progressable. An empty segment list passes the All check, which leaves ShouldShow to
            // decide.
            segmentCount.SetDisplay(challengeFormatter.SegmentCount.ShouldShow &&
                                    data.Data.ChallengeSegments.All(s => !s.IsProgressable()));
            segmentLabel.text = challengeFormatter.SegmentCount.GetFormattedValue();

            experience.SetDisplay(challengeFormatter.Experience.ShouldShow);
            experienceLabel.text = challengeFormatter.Experience.GetFormattedValue();

            coins.SetDisplay(challengeFormatter.Coins.ShouldShow);
            coinsLabel.text = challengeFormatter.Coins.GetFormattedValue();

            SetProgressView(data.Data, UnitSystem);
        }

        /// <summary>
        /// Picks one of three layouts. A combo challenge gets a bar and a label for each segment,
        /// and a single progressable segment gets one bar and one label. Otherwise each segment
        /// gets a box, followed by a label with the finished count.
        /// </summary>
        private void SetProgressView(ChallengeItem data, UnitSystem unitSystem)
        {
            if (data.IsCombo)
                for (var i = 0; i < data.ChallengeSegments.Count; i++)
                {
                    AddProgressBar((float)data.ChallengeSegments[i].TargetValue, (float)data.ChallengeSegments[i].Value);
                    var progressParts = data.ChallengeSegments[i].GetProgressParts(unitSystem);
                    var marginRight = 0f;

                    // Only the first segment's label gets a right margin of 48; every later label
                    // gets 0.
                    if (i == 0) marginRight = 48f;

                    AddProgressLabel(progressParts.TargetValue, progressParts.Value, progressParts.Unit,
                        marginRight: marginRight);
                }

            else if (data.ChallengeSegments.Count == 1 && data.ChallengeSegments[0].IsProgressable())
            {
                AddProgressBar((float)data.ChallengeSegments[0].TargetValue, (float)data.ChallengeSegments[0].Value);
                var progressParts = data.ChallengeSegments[0].GetProgressParts(unitSystem);
                AddProgressLabel(progressParts.TargetValue, progressParts.Value, progressParts.Unit);
            }
            else
            {
                // Boxes are filled by count, not by which segment finished. With 3 segments of
                // which 2 are finished, the counter starts at 2. Boxes 0 and 1 see 2 and 1 and are
                // marked completed, while box 2 sees 0, stays open and is marked last.
                var valueToCheckSegments = 0;

                foreach (var challengeSegmentItem in data.ChallengeSegments)
                    if (challengeSegmentItem.Finished)
                        valueToCheckSegments++;
                
                for (int i = 0; i < data.ChallengeSegments.Count; i++)
                {
                    if (i == data.ChallengeSegments.Count - 1)
                    {
                        AddProgressBox(valueToCheckSegments > 0, isLast: true);
                    }
                    else
                        AddProgressBox(valueToCheckSegments > 0, false);

                    valueToCheckSegments--;
                }

                // The label shows the finished count against the total, for example 2 with "/3",
                // and has its icon enabled.
                AddProgressLabel(data
                    .ChallengeSegments.Count.ToString(),
                    data.ChallengeSegments.Count(x => x.Finished).ToString(), showIcon: true);
            }
        }

        /// <summary>
        /// Adds a bar running from the default low value up to highValue; the segment's values are
        /// cast to float. The empty title keeps the bar from showing its own text.
        /// </summary>
        private void AddProgressBar(float highValue, float value)
        {
            var progressBar = new ProgressBar();
            progressBar.AddToClassList("default");
            progressBar.AddToClassList("challenge");
            progressBar.title = "";
            progressBar.highValue = highValue;
            progressBar.value = value;
            progressView.Add(progressBar);
        }

        /// <summary>
        /// Adds one segment box; completed and last only toggle USS classes on it.
        /// </summary>
        private void AddProgressBox(bool isCompleted, bool isLast)
        {
            var progressBox = new VisualElement();
            progressBox.AddToClassList("progress-box");
            if (isCompleted)
                progressBox.AddToClassList("completed");
            if (isLast)
                progressBox.AddToClassList("last");
            progressView.Add(progressBox);
        }

        private void AddProgressLabel(string total, string completed, string unit = null,
            bool showIcon = false, float marginRight = 0)
        {
            // Without a unit the total is joined tightly, as in "/3". With a unit it is spaced, so
            // total "10" and unit "km" give " / 10 km".
            var challengeTotal = string.IsNullOrEmpty(unit) ? "/" + total : " / " + total + " " + unit;
            progressView.Add(new ChallengeProgressLabel(progressLabelAsset.CloneTree(),
                    completed,
                    challengeTotal,
                    showIcon,
                    marginRight)
                .Root);
        }

        /// <summary>
        /// Removes only generated children. The VisualTreeAssets read in the constructor stay
        /// usable for the next Set.
        /// </summary>
        private void ClearContainers()
        {
            tags.Clear();
            progressView.Clear();
        }
    }
}
