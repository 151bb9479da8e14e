/*
 * Draws the compact weekly goals tile: a fixed title, a subtitle and background image that follow
 * the week's state, and an offset gradient shadow behind the content. Set picks the background,
 * the subtitle text and its color, then flags the tile for layout. LayoutChildren stacks the title
 * and subtitle inside the insets and sizes the shadow. LayoutBackground clears the background
 * color and pins the image to the top-left.
 */
using System;
using System.Linq;
using Sydenor.Backend.Translation;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using static Sydenor.UI.Common.Consts.Measures.Tiles;

namespace Sydenor.UI.Quest.Tiles
{
    public class WeeklyGoalsTileView : BaseTileView, ISettableTile<WeeklyGoalsTileContainer>
    {
        private const string CollectRewardImage = "Images/Design3/WeeklyGoals/collectRewardBackground";
        private const string AllTasksDoneImage = "Images/Design3/WeeklyGoals/allDoneBackground";
        private const string TasksRemainingImage = "Images/Design3/WeeklyGoals/tasksToDoBackground";

        private const float InsetHorizontal = 16f;
        private const float InsetVertical = 24f;

        private static Texture2D ShadowGradientTexture
        {
            get
            {
                // Built on first use and kept in the static field, so every tile shares one
                // texture. It is one pixel wide and as tall as the collection tile, and blends the
                // two shadow colors vertically.
                return shadowGradientTexture ?? (shadowGradientTexture = Graphics2DUtils.CreateVerticalLinearGradientTexture(1, (int)CollectionTileSize.y, new[] { Colors.Design3.CollectionShadow1, Colors.Design3.CollectionShadow2 }));
            }
        }

        private static Texture2D shadowGradientTexture;

        private UIRawImageView shadow;
        private UILabel titleLabel;
        private UILabel subtitleLabel;
        private UIImage icon;
        private static Texture2D backgroundTexture;
        private UIRawImageView background;

        public new WeeklyGoalsTileContainer Data { get => base.Data as WeeklyGoalsTileContainer; set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();

            // Masking is off and the base gradient is hidden; the shadow below stands in as this
            // tile's backdrop.
            MaskChildren = false;
            backgroundGradient.Active = false;

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Display32.With(fontStyle: FontStyles.UpperCase), Colors.Design3.Text.Default, I18n.Get("WeeklyGoalsTitle"));
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            subtitleLabel = LabelFactory.Design3.Create(transform, "subtitleLabel", LabelStyles.Text18Bold, Colors.Design3.Text.Default);
            subtitleLabel.Alignment = TextAnchor.MiddleLeft;
            subtitleLabel.OverflowMode = TextOverflowModes.Ellipsis;

            shadow = UIRect.Create<UIRawImageView>(transform, "shadow");
            shadow.Texture = ShadowGradientTexture;
            // As the first sibling it is drawn before, and so behind, the tile's other children.
            shadow.SetAsFirstSibling();
        }

        public void Set(WeeklyGoalsTileContainer dataContainer, UnitSystem unitSystem)
        {
            this.SetDetailPageAddress(new WeeklyGoalsDetailScreenAddress());

            var goals = dataContainer.Data.Data;
            bool rewardClaimable = dataContainer.Data.RewardClaimable;
            bool anyClaimable = goals.Any(g => g.IsClaimable) || rewardClaimable;
            // Used only in the last branch, where nothing is claimable, so it counts the goals not
            // yet completed; 4 goals with 1 completed give 3.
            var goalsToDo = goals.Count(g => !g.IsClaimable && g.CompletedAt == DateTime.MinValue);
            // TrueForAll is true for an empty list, so an empty week with no claimable reward
            // shows the all-completed text.
            bool allTasksDone = goals.TrueForAll(g => g.CompletedAt > DateTime.MinValue);

            // The priority matches the detail tile: claimable first, then all done, then
            // remaining. Each state has its own subtitle text and color.
            if (anyClaimable)
            {
                backgroundImage.Texture = Resources.Load<Texture>(CollectRewardImage);
                subtitleLabel.Text = I18n.Get("WeeklyGoalsRewardToCollect");
                subtitleLabel.Color = Colors.Design3.Text.Accent;
            }
            else if (allTasksDone)
            {
                backgroundImage.Texture = Resources.Load<Texture>(AllTasksDoneImage);
                subtitleLabel.Text = I18n.Get("WeeklyGoalsAllGoalsCompleted");
                subtitleLabel.Color = Colors.Design3.Text.Muted;
            }
            else
            {
                backgroundImage.Texture = Resources.Load<Texture>(TasksRemainingImage);
                subtitleLabel.Text = I18n.Get("WeeklyGoalsGoalsRemaining", goalsToDo);
                subtitleLabel.Color = Colors.Design3.Text.Default;
            }

            // The subtitle text changed, so the next layout pass trims the labels again.
            this.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize(Width - InsetHorizontal * 2);
            // The title never grows past 64 units, so the subtitle's position stays bounded.
            titleLabel.Height = Mathf.Min(titleLabel.Height, 64f);
            titleLabel.Left = InsetHorizontal;
            titleLabel.Top = InsetVertical;

            subtitleLabel.TrimSize(Width - InsetHorizontal * 2);
            subtitleLabel.Left = InsetHorizontal;
            subtitleLabel.Top = titleLabel.Bottom + 8f;

            // The shadow matches the tile size but is shifted 12 units right and down, so it shows
            // past the bottom and right edges.
            shadow.Size = Size;
            shadow.Top = 12f;
            shadow.Left = 12f;
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();
            // Set after the base call, so the clear color replaces whatever the base applied.
            BackgroundColor = Colors.Clear;

            // A square image that uses the tile's width for both sides, anchored at the top-left
            // corner.
            backgroundImage.Size = new Vector2(CollectionTileSize.x, CollectionTileSize.x);
            backgroundImage.Top = 0;
            backgroundImage.Left = 0;
        }
    }
}
