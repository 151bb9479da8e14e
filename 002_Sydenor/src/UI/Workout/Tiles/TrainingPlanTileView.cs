/*
 * Tile for a single training plan. It shows a background image with a placeholder, the plan's name
 * and description, four attribute values, joined and done status tags, any plan-specific tags and
 * a progress bar. Initialize creates the fixed tags and the progress bar once, and Set fills
 * everything from the container and then marks the tile ready. The layout overrides stack the
 * subtitle at the bottom, the title above it and the progress bar along the bottom edge, with
 * larger insets on large tiles.
 */
using PeldaRia.UI;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Common.Views;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.Tiles
{
    public class TrainingPlanTileView : AdvancedTileView, ISettableTile<TrainingPlanTileContainer>
    {
        private const string BackgroundPlaceholderPath = "Images/Design3/Tiles/tp-background-default";
        private const float TitleSubtitleMargin = 24.0f;

        private static Texture2D tpBackgroundPlaceholderTexture;

        private TileTagView joinedTag;
        private TileTagView completedTag;
        private ProgressBarView progressBarView;
        /// <summary>
        /// Reset at the start of Set and raised only after all content is filled, so ContentReady
        /// stays false for a container with null data.
        /// </summary>
        private bool contentReady;
        /// <summary>
        /// Tags built from the plan's own tag list. They are kept separately so the next Set can
        /// destroy them without touching the fixed joined and done tags.
        /// </summary>
        private readonly List<TileTagView> dynamicTags = new List<TileTagView>();

        /// <summary>
        /// Large tiles use 48 sideways and 40 from the bottom. Other tiles use 24 for both.
        /// </summary>
        private Vector2 ProgressBottomLeftInset => LargeTile ?
            new Vector2(48, 40) : new Vector2(TitleSubtitleMargin, TitleSubtitleMargin);

        public override bool ContentReady => base.ContentReady && contentReady;

        public TrainingPlanTileContainer Data { get => base.Data as TrainingPlanTileContainer; set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();

            backgroundImage.Texture = tpBackgroundPlaceholderTexture;

            joinedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark",
                I18n.Get("JoinedTag").ToUpper(),
                Colors.Design3.NonContextual.Eucalyptus.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default);
            completedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark",
                I18n.Get("DoneTag").ToUpper(),
                Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default);

            progressBarView = UIRect.Create<ProgressBarView>(transform, "progressBarView");
        }

        public void Set(TrainingPlanTileContainer dataContainer, UnitSystem unitSystem)
        {
            contentReady = false;

            var data = dataContainer.Data;
            // With no data, only the plan tags are rebuilt. Data, the texts and the detail address
            // keep their previous values.
            if (data == null)
            {
                SetDynamicTags(null);
                return;
            }

            Data = dataContainer;

            // Opening the tile leads to the detail screen for this plan's id.
            SetDetailPageAddress(new TrainingPlanDetailScreenAddress(data.Id));

            SetTPBackroundImage(data.BackgroundImageUrl.OriginalString);

            SetTitle(data.Name);
            SetSubtitle(data.Description);

            var tpFormatter = new TrainingPlanFormatter(data);
            // Attributes are cleared before being re-added, so repeated Set calls do not pile them
            // up. All four are shown with the icon above the value.
            ClearAttributes();
            AddAttribute(tpFormatter.Duration, true, IconPosition.Top);
            AddAttribute(tpFormatter.Workload, true, IconPosition.Top);
            AddAttribute(tpFormatter.Xp, true, IconPosition.Top);
            AddAttribute(tpFormatter.Coins, true, IconPosition.Top);

            // Passes the localized tag texts without the upper-casing used when the tags were
            // created in Initialize.
            joinedTag.Set(I18n.Get("JoinedTag"));
            completedTag.Set(I18n.Get("DoneTag"));

            // At most one status tag is visible, chosen by the plan's state. In any other state
            // both are hidden.
            joinedTag.Active = data.State == TrainingPlanState.InProgress;
            completedTag.Active = data.State == TrainingPlanState.Completed;
            SetDynamicTags(data.Tags);

            SetProgress(data);

            NeedsLayoutChildren = true;
            contentReady = true;
        }

        private void SetTPBackroundImage(string imageUrl)
        {
            backgroundImage.Url = null;
            backgroundImage.Texture = tpBackgroundPlaceholderTexture;
            backgroundImage.Url = imageUrl;
        }

        private void SetDynamicTags(System.Collections.Generic.IReadOnlyList<TrainingPlanTag> tagGroup)
        {
            // Rebuilds the tag list from scratch. It destroys the previous plan's tags, adds a tag
            // for each named entry, and re-adds the joined and done tags at the end. Those two
            // therefore stay in the list even when the plan has no tags or the data is null.
            tags.Clear();

            dynamicTags.ForEach(x => Destroy(x.gameObject));
            dynamicTags.Clear();
            if (tagGroup != null)
            {
                foreach (var tag in tagGroup)
                {
                    // Null entries and entries without a name are skipped.
                    if (tag == null || string.IsNullOrEmpty(tag.Name))
                    {
                        continue;
                    }

                    var dynamicTag = AddTag(null,
                        tag.Name,
                        Colors.Design3.NonContextual.DarkInkBlue.Default,
                        tag.Color,
                        null);

                    dynamicTags.Add(dynamicTag);
                }
            }

            tags.Add(joinedTag);
            tags.Add(completedTag);
        }

        private void SetProgress(TrainingPlanViewModel plan)
        {
            // Hidden for plans in the default state, shown in every other state.
            progressBarView.Active = plan.State != TrainingPlanState.Default;

            // With no training units or no user session, the bar is reset to zero. Otherwise the
            // total and finished counts are passed on; for example, 10 units with 4 finished gives
            // Set(10, 4).
            if (plan.TrainingUnitsCount < 1 || plan.LastUserSession == null)
            {
                progressBarView.Set(0);
                return;
            }

            progressBarView.Set(plan.TrainingUnitsCount, plan.LastUserSession.FinishedUnitsCount);
        }

        private static void InitTextures()
        {
            if (tpBackgroundPlaceholderTexture == null)
            {
                tpBackgroundPlaceholderTexture = Resources.Load<Texture2D>(BackgroundPlaceholderPath);
            }
        }

        protected override void LayoutTitleLabel()
        {
            if (titleLabel == null)
            {
                return;
            }

            LabelFactory.Design3.Style(titleLabel, TitleFontStyle);
            titleLabel.TrimSize(TitleTrimSize);
            titleLabel.Height = Mathf.Min(titleLabel.Height, TitleMaxHeight);
            titleLabel.Left = TitleInset.x;

            // The title sits 24 units above the subtitle when the subtitle is shown. Otherwise the
            // title takes the subtitle's bottom position.
            if (subtitleLabel != null && subtitleLabel.Active)
            {
                titleLabel.Bottom = subtitleLabel.Top - TitleSubtitleMargin;
            }
            else
            {
                titleLabel.Bottom = Height - TitleInset.y;
            }
        }

        protected override void LayoutSubtitleLabel()
        {
            if (subtitleLabel == null)
            {
                return;
            }

            // Hides the subtitle when its text is empty. LayoutTitleLabel reads this flag to
            // decide where the title goes.
            subtitleLabel.Active = !string.IsNullOrEmpty(subtitleLabel.Text);

            LabelFactory.Design3.Style(subtitleLabel, LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            subtitleLabel.TrimSize(TitleTrimSize);
            // The subtitle is capped at 50 units high.
            subtitleLabel.Height = Mathf.Min(50, subtitleLabel.Height);
            subtitleLabel.Left = TitleInset.x;
            subtitleLabel.Bottom = Height - TitleInset.y;
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();

            if (LargeTile)
            {
                // Large tiles centre the background horizontally, and other tiles right-align it.
                backgroundImage.CenterX = Width / 2;
            }
            else
            {
                backgroundImage.Right = Width;
            }
        }

        private void LayoutProgressView()
        {
            // For a 400-wide small tile, the bar is 352 wide at x 24, with its bottom 24 above the
            // tile's bottom edge.
            progressBarView.Width = Width - (ProgressBottomLeftInset.x * 2);
            progressBarView.TrimHeight();
            progressBarView.Left = ProgressBottomLeftInset.x;
            progressBarView.Bottom = Height - ProgressBottomLeftInset.y;

            progressBarView.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Title layout runs after the base layout, so it reads the subtitle's position as
            // placed there. The progress bar is laid out last.
            LayoutTitleLabel();
            LayoutProgressView();
        }
    }
}
