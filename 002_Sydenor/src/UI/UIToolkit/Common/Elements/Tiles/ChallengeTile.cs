/*
 * Renders a challenge as a clickable tile, built either from a size-specific template or from a
 * given root. The constructors resolve the labels, a SegmentedProgress wrapper, the badge,
 * sunbeams and reward elements once. Set then fills them from the model's Data, adds status tags
 * and value attributes through the base Tile helpers, draws progress and sets the reward preview.
 * Join and completion state decide the tags, the attributes, whether the sunbeams show and whether
 * progress is drawn. Clicking pushes the challenge detail screen for the challenge Id.
 */
using Sydenor.Backend;
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Challenge.Common;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using ArApp.Bff.Model.Response;
using ColorsD3 = Sydenor.UI.Common.Consts.Colors.Design3;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class ChallengeTile : Tile
    {
        private readonly Label titleLabel;
        private readonly Label descriptionLabel;
        private readonly SegmentedProgress progress;
        private readonly RemoteImage badge;
        private readonly RemoteImage badgeBackground;
        private readonly VisualElement sunbeams;

        private readonly RemoteImage rewardImage;
        private readonly Label rewardLabel;

        public ChallengeTile(TileSizeType sizeType, ChallengeTileViewModel data = null)
            : this(UitkTileAssets.GetChallengeTile(sizeType).CloneTree(), data)
        {
        }

        public ChallengeTile(VisualElement root, ChallengeTileViewModel data = null) : base(root)
        {
            titleLabel = Root.AssertQ<Label>("TitleLabel");
            descriptionLabel = Root.AssertQ<Label>("DescriptionLabel");
            // The template element is wrapped in a SegmentedProgress, and all progress drawing
            // goes through that wrapper.
            progress = new SegmentedProgress(Root.AssertQ("SegmentedProgress"));
            badge = Root.AssertQ<RemoteImage>("BadgeImage");
            badgeBackground = Root.AssertQ<RemoteImage>("BadgeBackground");
            sunbeams = Root.AssertQ<VisualElement>("Sunbeams");

            rewardImage = Root.AssertQ<RemoteImage>("RewardImage");
            // The reward label is looked up inside the reward image, so the template must nest it
            // there.
            rewardLabel = rewardImage.AssertQ<Label>("RewardLabel");

            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(ChallengeTileViewModel data)
        {
            titleLabel.text = data.Data.Title.ToUpper();
            descriptionLabel.text = ChallengeTimeHelper.GetChallengeTimeStatusText(data.Data, false);

            badge.Url = data.Data.LogoUrl;
            badgeBackground.Url = data.Data.LogoUrl;

            // The sunbeams appear only for completed challenges.
            sunbeams.SetDisplay(data.Data.IsCompleted);

            // The handler captures the model, so a click opens the challenge from the latest Set.
            ClickAction = () =>
            {
                Screens.Push(new ChallengeDetailScreenAddress(data.Data.Id));
            };

            AddTags(data);
            AddAttributes(data);
            SetProgress(data);
            
            // The reward preview may be null; SetReward then clears the reward image and drops the
            // has-reward class.
            SetReward(data.Data.PartRewardsPreview);

            Root.DeactivateChildrenPicking();
            SetCaptionTag(data.CaptionTag);
        }

        private void AddTags(ChallengeTileViewModel data)
        {
            // Joined and Done never appear together, because Joined requires the challenge not to
            // be completed. Coming soon is checked separately and can appear alongside either one.
            if (data.Data.IsSigned && !data.Data.IsCompleted)
            {
                string title = I18n.Get("JoinedTag");
                Color? textColor = ColorsD3.NonContextual.DarkInkBlue.Default;
                AddTag(title, ColorsD3.NonContextual.Eucalyptus.Default, textColor,
                    "Images/Design3/RouteDetail/icon-checkmark", ColorsD3.NonContextual.DarkInkBlue.Default);
            }

            if (data.Data.IsCompleted)
            {
                string title = I18n.Get("DoneTag");
                Color? textColor = ColorsD3.NonContextual.DarkInkBlue.Default;
                AddTag(title, ColorsD3.NonContextual.JonquilYellow.Default, textColor,
                    "Images/Design3/RouteDetail/icon-checkmark", ColorsD3.NonContextual.DarkInkBlue.Default);
            }

            // DateFrom is compared with the current UTC time, so it is treated as a UTC value. A
            // start later than now adds the Coming soon tag.
            if (data.Data.DateFrom > DateTime.UtcNow)
            {
                string title = I18n.Get("ComingSoonTag");
                Color? textColor = ColorsD3.Text.OnColor;
                AddTag(title, ColorsD3.NonContextual.JeansBlue.Default, textColor);
            }
        }

        private void AddAttributes(ChallengeTileViewModel data)
        {
            // The registered-users attribute is added unconditionally, even when the count is
            // zero.
            AddAttribute(new RegisteredUsers(data.Data.RacersCount).GetFormattedValue(),
                "Images/Design3/ValueIcons/icon-user-check");

            // The progress attribute appears only while the user has joined and not yet finished.
            if (data.Data.IsSigned && !data.Data.IsCompleted)
            {
                AddAttribute(new ChallengeProgress(data.Data).GetFormattedValue(),
                    "Images/Design3/ValueIcons/icon-yes-circle");
            }

            // As with experience below, only a positive amount adds the attribute.
            if (data.Data.Coins > 0)
            {
                AddAttribute(new Coins(data.Data.Coins).GetFormattedValue(), "Images/Design3/Tiles/icon-coin",
                    ColorsD3.NonContextual.JonquilYellow.Default);
            }

            if (data.Data.Experience > 0)
            {
                AddAttribute(new Experience(data.Data.Experience).GetFormattedValue(),
                    "Images/Design3/ValueIcons/icon-xp", ColorsD3.NonContextual.Eucalyptus.Default);
            }
        }

        private void SetProgress(ChallengeTileViewModel data)
        {
            var segments = data.Data.ChallengeSegments;

            // If the user has not joined, the challenge is completed or there are no segments, the
            // bar is reset to zero of zero.
            if (!data.Data.IsSigned || data.Data.IsCompleted || segments.Count == 0)
            {
                progress.SetProgress(0, 0);
                return;
            }

            // If every segment can report its own progress, each segment contributes its value.
            // Otherwise the bar falls back to counting: three segments with two finished gives
            // SetProgress(3, 2).
            if (segments.All(x => x.IsProgressable()))
            {
                progress.SetProgress(segments.Select(x => x.GetProgress()).ToArray());
            }
            else
            {
                progress.SetProgress(segments.Count, segments.Count(x => x.Finished)
                );
            }
        }

        /// <summary>
        /// This method is public, so the reward preview can be updated apart from Set. A null
        /// argument removes the has-reward class and sets the image URL to null.
        /// </summary>
        public void SetReward(RewardAvatarPartContractData data)
        {
            background.EnableInClassList("has-reward", data != null);
            rewardImage.Url = data?.ImageUrl;
        }
    }
}
