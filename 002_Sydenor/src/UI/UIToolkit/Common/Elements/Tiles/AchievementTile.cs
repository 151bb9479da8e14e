/*
 * Renders an achievement as a clickable tile, built either from a tile template chosen by size or
 * from a supplied root element. The constructors look up the title, progress bar and three remote
 * images once. Set then fills them from an AchievementTileViewModel and adds tags, attributes and
 * progress through the base Tile helpers. Whether the achievement is unlocked and completed
 * decides the title colour, which tags appear and whether the progress bar is shown. Clicking the
 * tile pushes the achievement detail screen for the model's Id.
 */
using Sydenor.Backend;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using ColorsD3 = Sydenor.UI.Common.Consts.Colors.Design3;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class AchievementTile : Tile
    {
        private readonly Label titleLabel;
        private readonly ProgressBar progress;
        private readonly RemoteImage badge;
        private readonly RemoteImage reward;
        private readonly RemoteImage badgeBackground;

        public AchievementTile(TileSizeType sizeType, AchievementTileViewModel data = null)
            : this(UitkTileAssets.GetAchievementTile(sizeType).CloneTree(), data)
        {
        }

        /// <summary>
        /// Both constructors end here. Set runs only when a model is passed, so a tile built
        /// without one keeps the template's defaults until Set is called.
        /// </summary>
        public AchievementTile(VisualElement root, AchievementTileViewModel data = null) : base(root)
        {
            titleLabel = Root.AssertQ<Label>("TitleLabel");
            progress = Root.AssertQ<ProgressBar>("ProgressBar");
            badge = Root.AssertQ<RemoteImage>("BadgeImage");
            reward = Root.AssertQ<RemoteImage>("RewardImage");
            badgeBackground = Root.AssertQ<RemoteImage>("BadgeBackground");

            if (data != null)
            {
                Set(data);
            }
        }

        /// <summary>
        /// Set reads fields of data without a null check, so data must not be null.
        /// </summary>
        public void Set(AchievementTileViewModel data)
        {
            bool isUnlocked = data.IsUnlocked;

            // ToUpper uses the current culture's casing rules.
            titleLabel.text = data.Title.ToUpper();
            titleLabel.style.color = isUnlocked ? Sydenor.UI.Common.Consts.Colors.White : ColorsD3.Text.Muted;

            badge.Url = data.BadgeUrl;
            // The badge and its background load the same URL.
            badgeBackground.Url = data.BadgeUrl;

            reward.Url = data.RewardUrl;
            // The shows-reward class is turned on only for a non-empty RewardUrl; both null and
            // empty leave it off.
            background.EnableInClassList("shows-reward", !string.IsNullOrEmpty(data.RewardUrl));

            // The handler captures this model, so a click opens the detail screen for the Id
            // passed to the latest Set.
            ClickAction = () =>
            {
                Screens.Push(new AchievementDetailScreenAddress(data.Id));
            };

            AddTags(data);
            AddAttributes(data);
            SetProgress(data);


            Root.DeactivateChildrenPicking();

            SetCaptionTag(data.CaptionTag);
        }

        private void AddTags(AchievementTileViewModel data)
        {
            bool isUnlocked = data.IsUnlocked;

            if (data.IsOutdoor)
            {
                string title = I18n.Get("OutdoorTag");
                Color? textColor = ColorsD3.Text.Default;
                AddTag(title, ColorsD3.Background.Canvas, textColor);
            }

            // Done needs both completed and unlocked, so a completed but locked achievement shows
            // the Locked tag instead. The Outdoor tag is independent of both.
            if (data.IsCompleted && isUnlocked)
            {
                string title = I18n.Get("DoneTag");
                Color? textColor = ColorsD3.Text.OnColor;
                AddTag(title, ColorsD3.NonContextual.JonquilYellow.Default, textColor, "Images/Design3/Tiles/icon-tag-checkmark", ColorsD3.Text.OnColor);
            }

            if (!isUnlocked)
            {
                string title = I18n.Get("LockedTag");
                Color? textColor = ColorsD3.Text.Muted;
                AddTag(title, ColorsD3.Background.Canvas, textColor, "Images/Design3/Tiles/icon-lock", ColorsD3.Text.Muted);
            }
        }

        private void AddAttributes(AchievementTileViewModel data)
        {
            // Only positive amounts add an attribute; zero or negative coins or points are left
            // out.
            if (data.CoinsForCompletion > 0)
            {
                AddAttribute(new Coins(data.CoinsForCompletion).GetFormattedValue(), "Images/Design3/Tiles/icon-coin", ColorsD3.NonContextual.JonquilYellow.Default);
            }

            if (data.AchievementPointsForCompletion > 0)
            {
                AddAttribute(new Points(data.AchievementPointsForCompletion).GetFormattedValue(), "Images/Design3/Achievements/icon-trophy", ColorsD3.Text.Muted);
            }
        }

        private void SetProgress(AchievementTileViewModel data)
        {
            // The bar is hidden for completed and for locked achievements, so it appears only
            // while an unlocked achievement is still in progress.
            if (data.IsCompleted || !data.IsUnlocked)
            {
                progress.SetDisplay(false);
                return;
            }

            (string progressValue, string goalValue, string unit) = data.Type.GetAchievementProgressStrings(data.CurrentGoalsValuesSum, data.TotalGoalsValuesSum, UnitSystem);
            progress.SetDisplay(true);
            // The ratio is clamped into 0..1. For example, 3 of 4 gives 0.75, while 5 of 4 gives 1
            // rather than 1.25.
            progress.value = Mathf.Clamp01((float)data.CurrentGoalsValuesSum / (float)data.TotalGoalsValuesSum);
            // The title shows the formatted unclamped values even when the bar itself is clamped.
            progress.title = $"{progressValue} / {goalValue} {unit}";
        }
    }
}
