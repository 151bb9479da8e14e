/*
 * Shows one training plan as a tile. Initialize creates a shared placeholder background, the
 * joined and done tags, and a progress bar. Set then fills in the title, description, background
 * image, attributes from TrainingPlanTileFormatter, tag states, dynamic tags and progress, and
 * marks the content ready only once all of that is done. The layout overrides stack the title
 * above the subtitle and pin the progress bar to the bottom with insets that depend on LargeTile.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Common.Views;
using Sydenor.UI.TrainingPlan.Content;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.TrainingPlan.Tiles
{
    public class TrainingPlanTileView : AdvancedTileView, ISettableTile<TrainingPlanTileContainer>
    {
        [NotNull]
        private const string BackgroundPlaceholderPath = "Images/Design3/Tiles/tp-background-default";
        private const float TitleSubtitleMargin = 24f;
        /// <summary>
        /// Static, so the placeholder is loaded from Resources once and shared by every plan tile.
        /// </summary>
        private static Texture2D tpBackgroundPlaceholderTexture;
        /// <summary>
        /// Holds only the tags created from the plan's own tag list. SetDynamicTags destroys and
        /// rebuilds them on every Set, while the joined and completed tags live for the whole tile.
        /// </summary>
        private readonly List<TileTagView> dynamicTags = new();
        private TileTagView joinedTag;
        private TileTagView completedTag;
        private ProgressBarView progressBarView;

        /// <summary>
        /// A large tile uses 48 horizontally and 40 from the bottom. A small tile uses 24 on both.
        /// </summary>
        private Vector2 ProgressBottomLeftInset => LargeTile
            ? new Vector2(48f, 40f)
            : new Vector2(TitleSubtitleMargin, TitleSubtitleMargin);

        private bool contentReady;
        /// <inheritdoc />
        public override bool ContentReady => base.ContentReady && contentReady;

        public new TrainingPlanTileContainer Data
        {
            get => base.Data as TrainingPlanTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitTextures();
            backgroundImage.Texture = tpBackgroundPlaceholderTexture;
            
            joinedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("JoinedTag").ToUpper(),
                Colors.Design3.NonContextual.Eucalyptus.Default, textColor: Colors.Design3.NonContextual.DarkInkBlue.Default,
                iconColor:Colors.Design3.NonContextual.DarkInkBlue.Default);
            
            completedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag").ToUpper(),
                Colors.Design3.NonContextual.JonquilYellow.Default, textColor: Colors.Design3.NonContextual.DarkInkBlue.Default,
                iconColor:Colors.Design3.NonContextual.DarkInkBlue.Default);

            progressBarView = Create<ProgressBarView>(transform, "progressBarView");
        }

        public void Set(TrainingPlanTileContainer dataContainer, UnitSystem unitSystem)
        {
            // ContentReady stays false from here until every step below has finished. A null plan
            // returns early and leaves it false.
            contentReady = false;
            var plan = dataContainer.Data;
    
            if (plan == null)
            {
                // With no plan, only the tag list is reset: the old dynamic tags are removed and
                // the joined and completed tags are re-added. The previous title, image and data
                // are kept.
                SetDynamicTags(null);
                return;
            }

            // Push data in.
            Data = dataContainer;

            // Set View. 
            SetDetailPageAddress(new Backend.TrainingPlan.Content.TrainingPlanDetailScreenAddress(plan.Id));
            SetTrainingPlanBackgroundImage(plan.BackgroundImageUrl.OriginalString);
            SetTitle(plan.Name);
            SetSubtitle(plan.Description);

            var formatter = new TrainingPlanTileFormatter(plan);
            ClearAttributes();
            AddAttribute(formatter.Duration);
            AddAttribute(formatter.Workload);
            AddAttribute(formatter.Xp);
            AddAttribute(formatter.Coins);
            joinedTag.Set(I18n.Get("JoinedTag"));
            completedTag.Set(I18n.Get("DoneTag"));
            // At most one of the two status tags is active, since a plan has a single state. A
            // plan in any other state shows neither.
            joinedTag.Active = plan.State == TrainingPlanState.InProgress;
            completedTag.Active = plan.State == TrainingPlanState.Completed;
            SetDynamicTags(plan.Tags);
            SetProgress(plan);
            NeedsLayoutChildren = true;
            contentReady = true;
        }

        private void SetTrainingPlanBackgroundImage(string imageUrl)
        {
            // The URL is cleared and the placeholder is set before the new URL is assigned, so
            // every plan starts from the placeholder texture, not the previous plan's image.
            backgroundImage.Url = null;
            backgroundImage.Texture = tpBackgroundPlaceholderTexture;
            backgroundImage.Url = imageUrl;
        }

        private void SetDynamicTags([CanBeNull] IReadOnlyList<TrainingPlanTag> tagGroup)
        {
            // The dynamic tag objects are destroyed and rebuilt, but the joined and completed tags
            // are only removed from the list and added back at the end. They always follow the
            // plan's own tags.
            tags.Clear();
            dynamicTags.ForEach(x => Destroy(x.gameObject));
            dynamicTags.Clear();
            if (tagGroup != null)
            {
                foreach (var tag in tagGroup)
                {
                    // Null tags and tags with an empty name are skipped.
                    if (tag != null && !string.IsNullOrEmpty(tag.Name))
                        dynamicTags.Add(AddTag(null, tag.Name, Colors.Design3.NonContextual.DarkInkBlue.Default, tag.Color));
                }
            }

            tags.Add(joinedTag);
            tags.Add(completedTag);
        }

        private void SetProgress(TrainingPlanTileViewModel plan)
        {
            // The bar is shown for any registered plan. A plan with no progress data shows an
            // empty bar.
            progressBarView.Active = plan.State != TrainingPlanState.NotRegistered;
            if (plan.Progress == null)
            {
                progressBarView.Set(0);
                return;
            }
            progressBarView.Set(plan.Progress.Target, plan.Progress.Current);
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
                return;
            
            LabelFactory.Design3.Style(titleLabel, TitleFontStyle);
            
            titleLabel.TrimSize(TitleTrimSize);
            // Title height is capped at TitleMaxHeight. If the subtitle is visible, the title's
            // bottom sits 24 above it; otherwise the title drops to the bottom inset the subtitle
            // would use.
            titleLabel.Height = Mathf.Min(titleLabel.Height, TitleMaxHeight);
            titleLabel.Left = TitleInset.x;
            if (subtitleLabel != null && subtitleLabel.Active)
                titleLabel.Bottom = subtitleLabel.Top - TitleSubtitleMargin;
            else
                titleLabel.Bottom = Height - TitleInset.y;
        }

        protected override void LayoutSubtitleLabel()
        {
            if (subtitleLabel == null)
                return;

            // A subtitle with empty text is hidden, which makes LayoutTitleLabel move the title
            // down to the bottom inset.
            subtitleLabel.Active = !string.IsNullOrEmpty(subtitleLabel.Text);
            LabelFactory.Design3.Style(subtitleLabel, LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
        
            subtitleLabel.TrimSize(TitleTrimSize);
            // Subtitle height is capped at 50 and its bottom sits at the bottom inset, below the
            // title.
            subtitleLabel.Height = Mathf.Min(50, subtitleLabel.Height);
            subtitleLabel.Left = TitleInset.x;
            subtitleLabel.Bottom = Height - TitleInset.y;
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();
            // A large tile centres the background horizontally, while a small tile aligns it to
            // the right edge.
            if (LargeTile)
                backgroundImage.CenterX = Width / 2f;
            else
                backgroundImage.Right = Width;
        }

        private void LayoutProgressView()
        {
            // The bar spans the tile minus the inset on both sides. For example, a small tile 400
            // wide gives a bar 352 wide at left 24, with its bottom 24 above the tile's bottom.
            progressBarView.Width = Width - ProgressBottomLeftInset.x * 2;
            progressBarView.TrimHeight();
            progressBarView.Left = ProgressBottomLeftInset.x;
            progressBarView.Bottom = Height - ProgressBottomLeftInset.y;
            progressBarView.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The title is laid out again after the base layout, so it is placed against the
            // subtitle's Active state and Top as they stand at this point.
            LayoutTitleLabel();
            LayoutProgressView();
        }
    }
}
