/*
 * Renders one stage of a global challenge as a tile: the stage badge over a blurred, masked copy
 * of the same badge, a distance target or final-stage title, a coin or XP amount, up to three
 * virtual and three real reward icons, and a progress strip with a label. Initialize builds every
 * child view once with no content. Set then fills them from the container's view model, sends
 * final stages and regular stages down separate helpers that recolour and dim the shared views,
 * and flags a relayout. LayoutChildren places everything relative to the tile's centre and bottom
 * edge.
 */
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Tiles
{
    public class GlobalChallengeStageTileView : AdvancedTileView, ISettableTile<GlobalChallengeStageTileContainer>
    {
        /// <summary>
        /// Resource path of the circular mask texture that clips the blurred background badge.
        /// </summary>
        private const string MaskPath = "Images/Design3/Masks/circular-mask";
        
        private const int Margin = 24;
        /// <summary>
        /// Reward icons are 64 px squares. LayoutChildren spaces them 68 px apart, which leaves a 4
        /// px gap between neighbours.
        /// </summary>
        private const int RewardsIconSize = 64;
        private const int RewardImageLeftOffset = 184;
        private const int RewardIconOffset = 4;
        /// <summary>
        /// Caps both reward rows. Only this many icon views are created per row, so any rewards
        /// beyond it are never shown.
        /// </summary>
        private const int MaxRewardImages = 3;

        private TileTagView completedTag;
        private UIMaskedCachedRawImageView stageBackgroundMaskedImage;
        private UICachedRawImageView stageImage;
        private UILabel stageTargetLabel;
        private UIImageLabel coinsPerStage;
        private UIImageLabel xpPerStage;
        private UILabel virtualRewardsLabel;
        private UILabel realRewardsLabel;
        private UIImage progressImage;
        private UILabel progressLabel;
        
        /// <summary>
        /// Static, so the mask is loaded on the first Initialize of any instance and then shared by
        /// every later tile.
        /// </summary>
        private static Texture2D mask;

        /// <summary>
        /// 144 by 48 (Margin * 2) box used by both reward row labels. The icons in each row are
        /// vertically centred on it.
        /// </summary>
        private readonly Vector2 rewardsLabelSize = new Vector2(144, Margin * 2);
        
        private readonly List<UICachedImageView> virtualRewardsImages = new();
        private readonly List<UICachedImageView> realRewardsImages = new();

        /// <summary>
        /// Retypes the base Data. The `as` cast yields null if the stored data is some other
        /// container type.
        /// </summary>
        public new GlobalChallengeStageTileContainer Data
        {
            get => base.Data as GlobalChallengeStageTileContainer;
            set => base.Data = value;
        }

        protected override bool ShowBackground => false;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Canvas;
            
            // The tag is created once here. Set and SetAsFinalStage switch it on or off according
            // to the stage's state.
            completedTag = AddTag(
                "Images/Design3/Tiles/icon-tag-checkmark",
                I18n.Get("DoneTag").ToUpper(),
                Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default);
            
            stageBackgroundMaskedImage = UIRect.Create<UIMaskedCachedRawImageView>(transform, nameof(stageBackgroundMaskedImage));
            // `??=` loads the mask only while the static field is still null, so later tiles reuse
            // the same texture.
            stageBackgroundMaskedImage.MaskTexture = mask ??= Resources.Load<Texture2D>(MaskPath);
            stageBackgroundMaskedImage.Alpha = 0.6f;
            stageBackgroundMaskedImage.Blurred = true;
            // Starts transparent and turns white only in the Loaded handler, so nothing is drawn
            // before the badge has arrived.
            stageBackgroundMaskedImage.Color = Colors.Clear;
            stageBackgroundMaskedImage.Loaded += () => stageBackgroundMaskedImage.Color = Colors.White;
            
            stageImage = UIRect.Create<UICachedRawImageView>(transform, nameof(stageImage));
            stageImage.Color = Colors.Clear;
            stageImage.Loaded += () => stageImage.Color = Colors.White;
            
            stageTargetLabel = LabelFactory.Design3.Create(transform, nameof(stageTargetLabel), LabelStyles.Display40, Colors.Design3.Text.Default);
            
            // Coins and XP share one spot in the layout. Set shows only one of them per stage.
            coinsPerStage = ImageLabelFactory.Design3.Create(
                transform,
                nameof(coinsPerStage),
                LabelStyles.Text24Bold,
                Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-coin"),
                Colors.Design3.NonContextual.JonquilYellow.Default,
                null,
                32);
            
            xpPerStage = ImageLabelFactory.Design3.Create(
                transform,
                nameof(xpPerStage),
                LabelStyles.Text24Bold,
                Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-xp"),
                Colors.Design3.NonContextual.Eucalyptus.Default,
                null,
                32);
            
            virtualRewardsLabel = LabelFactory.Design3.Create(transform, nameof(virtualRewardsLabel), LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            virtualRewardsLabel.Text = I18n.Get("GlobalChallengeDetailStageVirtualRewardsLabel");

            // Creates the fixed pools of icon views for both reward rows up front. They start
            // hidden, and Set later activates only as many as the data needs.
            for (var i = 0; i < MaxRewardImages; i++)
            {
                var virtualRewardImage = UIRect.Create<UICachedImageView>(transform, $"virtualRewardsImage{i}");
                virtualRewardImage.Size = new Vector2(RewardsIconSize, RewardsIconSize);
                virtualRewardImage.Hidden = true;
                virtualRewardImage.Color = Colors.Clear;
                // Each lambda captures its own loop-local view, so every icon becomes visible only
                // when its own image has loaded.
                virtualRewardImage.Loaded = () => virtualRewardImage.Color = Colors.White;
                virtualRewardsImages.Add(virtualRewardImage);

                var realRewardImage = UIRect.Create<UICachedImageView>(transform, $"realRewardsImage{i}");
                realRewardImage.Size = new Vector2(RewardsIconSize, RewardsIconSize);
                realRewardImage.Hidden = true;
                realRewardImage.Color = Colors.Clear;
                realRewardImage.Loaded = () => realRewardImage.Color = Colors.White;
                realRewardsImages.Add(realRewardImage);
            }
            
            realRewardsLabel = LabelFactory.Design3.Create(transform, nameof(realRewardsLabel), LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            realRewardsLabel.Text = I18n.Get("GlobalChallengeDetailStageRealRewardsLabel");
            
            progressImage = UIRect.Create<UIImage>(transform, nameof(progressImage));
            progressImage.Color = Colors.Design3.NonContextual.JonquilYellow.Default;
            progressImage.Alpha = 0.16f;

            progressLabel = LabelFactory.Design3.Create(transform, nameof(progressLabel), LabelStyles.Text24, Colors.Design3.NonContextual.JonquilYellow.Default);
            // Rich text is needed because the progress texts wrap values in <b> tags.
            progressLabel.RichText = true;
        }

        /// <summary>
        /// Does nothing when the container holds no view model, so the tile keeps whatever it
        /// showed before. Otherwise it points the tile's detail page at this stage's reward screen.
        /// </summary>
        public void Set(GlobalChallengeStageTileContainer dataContainer, UnitSystem unitSystem)
        {
            var data = dataContainer.Data;

            if (data == null)
                return;

            SetDetailPageAddress(new GlobalChallengeStageRewardScreenAddress(data));
            
            // Later steps can overwrite this: SetAsFinalStage replaces it with the user's own
            // completion flag.
            completedTag.Active = data.State == GlobalChallengeStageState.Completed;
            
            // Restores the colour, image alpha and progress visibility that the final, completed
            // and locked paths change. A later Set call on the same tile therefore starts from the
            // defaults.
            stageTargetLabel.Color = Colors.Design3.Text.Default;
            stageImage.Alpha = 1f;
            
            progressImage.Active = true;
            progressLabel.Active = true;
            
            if (data.IsFinalStage)
                SetAsFinalStage(data);
            else
                SetAsRegularStage(data, unitSystem);

            // Both badge views get the new URL only after their colour is cleared. The Loaded
            // handlers from Initialize then make them visible again once the new image is ready.
            stageImage.Url = null;
            stageImage.Color = Colors.Clear;
            stageImage.Url = data.BadgeUrl;
            
            stageBackgroundMaskedImage.Url = null;
            stageBackgroundMaskedImage.Color = Colors.Clear;
            stageBackgroundMaskedImage.Url = data.BadgeUrl;

            // N0 adds group separators and drops decimals, e.g. 12500 coins shows as "+12,500".
            coinsPerStage.Text = $"+{data.VirtualRewards.Coins:N0}";
            coinsPerStage.TrimSize();
            
            xpPerStage.Text = $"+{data.VirtualRewards.Experience:N0}";
            xpPerStage.TrimSize();
            
            // Any positive coin amount wins; only otherwise is the XP amount shown. Both stay at
            // the same centre, so LayoutChildren needs no branch.
            if (data.VirtualRewards.Coins > 0)
            {
                coinsPerStage.Active = true;
                xpPerStage.Hidden = true;
            }
            else
            {
                coinsPerStage.Hidden = true;
                xpPerStage.Active = true;
            }
                
            // Switch off every icon from a previous Set before activating just the ones this stage
            // needs.
            for (var i = 0; i < MaxRewardImages; i++)
            {
                virtualRewardsImages[i].Active = false;
                realRewardsImages[i].Active = false;
            }
            
            // Clamped to the pool size. For example, 5 real rewards show the first 3 icons, and 0
            // rewards hide the row label as well.
            var realRewardsToShow = Mathf.Min(data.RealRewards.Count, MaxRewardImages);
            realRewardsLabel.Active = realRewardsToShow > 0;
            
            for (var i = 0; i < realRewardsToShow; i++)
            {
                realRewardsImages[i].Active = true;
                realRewardsImages[i].Url = data.RealRewards[i].ImageUrl;
            }

            // The virtual row label has no matching toggle, so it stays visible even when no
            // virtual reward icons are shown.
            var virtualRewardsToShow = Mathf.Min(data.VirtualRewards.Parts.Count, MaxRewardImages);

            for (var i = 0; i < virtualRewardsToShow; i++)
            {
                virtualRewardsImages[i].Active = true;
                virtualRewardsImages[i].Url = data.VirtualRewards.Parts[i].ImageUrl;
            }
            
            // Sizes changed through TrimSize and the coin or XP swap, so children are laid out
            // again.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The final stage shows a title instead of a distance, and the progress label shows
        /// overall completed stages over the total, e.g. "&lt;b&gt;3/5&lt;/b&gt;".
        /// </summary>
        private void SetAsFinalStage(GlobalChallengeStageViewModel data)
        {
            completedTag.Active = data.IsUserCompleted;

            stageTargetLabel.Text = I18n.Get("GlobalChallengeDetailStageFinalTitle");
            stageTargetLabel.Color = Colors.Design3.Text.Accent;
            stageTargetLabel.TrimSize();

            progressLabel.Text = $"<b>{data.CompletedStages}/{data.StageCount}</b>";
            progressLabel.TrimSize();
            
            // Accent and yellow colours only when every stage is done. Otherwise the strip turns
            // white, the label is muted and the badge is dimmed to 40%.
            if (data.CompletedStages == data.StageCount)
            {
                progressLabel.Color = Colors.Design3.Text.Accent;
                progressImage.Color = Colors.Design3.NonContextual.JonquilYellow.Default;
            }
            else
            {
                progressLabel.Color = Colors.Design3.Text.Muted;    
                progressImage.Color = Colors.White;   
                stageImage.Alpha = 0.4f;
            }
        }

        private void SetAsRegularStage(GlobalChallengeStageViewModel data, UnitSystem unitSystem)
        {
            stageTargetLabel.Text = Backend.Utils.Units.FormatDistance(data.TargetMeters, unitSystem);
            stageTargetLabel.TrimSize();
            
            // A user who has not joined always sees a stage as Locked, whatever its real state,
            // and so gets no progress strip.
            switch (data.HasUserJoined ? data.State : GlobalChallengeStageState.Locked)
            {
                case GlobalChallengeStageState.Locked:
                    
                    progressImage.Hidden = true;
                    progressLabel.Hidden = true;
                    break;
                
                case GlobalChallengeStageState.Active:
                    
                    SetStageAsActive();
                    break;
                
                case GlobalChallengeStageState.Completed:

                    SetStageAsCompleted(data, unitSystem);
                    break;
            }
        }

        private void SetStageAsActive()
        {
            progressImage.Color = Colors.Design3.NonContextual.Eucalyptus.Default;
            progressLabel.Color = Colors.Design3.NonContextual.Eucalyptus.Default;
            progressLabel.Text = I18n.Get("GlobalChallengeDetailStageProgressLabelInProgress");
            progressLabel.TrimSize();
            
            // Restores the 0.6 background alpha, because the completed path lowers it to 0.4 and
            // the field persists across Set calls.
            stageBackgroundMaskedImage.Alpha = 0.6f;
        }

        private void SetStageAsCompleted(GlobalChallengeStageViewModel data, UnitSystem unitSystem)
        {
            // Puts the user's contribution, formatted in the chosen unit system and bolded, into
            // the localized contribution text.
            progressLabel.Text = I18n.Get("GlobalChallengeDetailStageProgressLabelContribution", $"<b>{Backend.Utils.Units.FormatDistance(data.MetersContributed, unitSystem)}</b>");
            progressLabel.TrimSize();

            // Yellow and accent colours mark a stage the user personally completed. A stage
            // completed without them gets white and muted colours.
            if (data.IsUserCompleted)
            {
                progressLabel.Color = Colors.Design3.Text.Accent;
                progressImage.Color = Colors.Design3.NonContextual.JonquilYellow.Default;
            }
            else
            {
                progressLabel.Color = Colors.Design3.Text.Muted;    
                progressImage.Color = Colors.White;   
            }
            
            stageTargetLabel.Color = Colors.Design3.Text.Subtle;
            stageImage.Alpha = 0.4f;
            stageBackgroundMaskedImage.Alpha = 0.4f;
        }

        /// <summary>
        /// Stacks the badge, the title and the coin or XP amount from the top. The reward rows and
        /// the progress strip are anchored to the bottom. For example, with Height 600 the virtual
        /// label's bottom sits at 408, the real label's at 496 and the progress strip's at 576.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            stageImage.Size = new Vector2(96, 96);
            stageImage.CenterX = CenterX;
            stageImage.Top = 48;

            // The 600 px blurred copy is centred on the 96 px badge, so it spreads well beyond it
            // as a glow.
            stageBackgroundMaskedImage.Size = new Vector2(600, 600);
            stageBackgroundMaskedImage.Center = stageImage.Center;
            
            // Trimmed again here because Set may have changed the text after the last trim.
            stageTargetLabel.TrimSize();
            stageTargetLabel.Top = stageImage.Bottom + 24;
            stageTargetLabel.CenterX = CenterX;

            // Margin / 2f puts the amount 12 px below the title.
            coinsPerStage.Top = stageTargetLabel.Bottom + Margin / 2f;
            coinsPerStage.CenterX = CenterX;
            
            xpPerStage.Center = coinsPerStage.Center;

            virtualRewardsLabel.Size = rewardsLabelSize;
            virtualRewardsLabel.Left = Margin;
            virtualRewardsLabel.Bottom = Height - 192;
            
            realRewardsLabel.Size = rewardsLabelSize;
            realRewardsLabel.Left = Margin;
            realRewardsLabel.Bottom = Height - 104;

            for (var i = 0; i < MaxRewardImages; i++)
            {
                virtualRewardsImages[i].CenterY = virtualRewardsLabel.CenterY;
                // Each icon's left edge moves 68 px per index: 184, 252 and 320 for the three
                // slots.
                virtualRewardsImages[i].Left = RewardImageLeftOffset + i * 68;
                
                realRewardsImages[i].CenterY = realRewardsLabel.CenterY;
                realRewardsImages[i].Left = RewardImageLeftOffset + i * 68;
            }
            
            progressImage.Size = new Vector2(360, 48);
            progressImage.Bottom = Height - 24;
            progressImage.CenterX = CenterX;
            
            // The label is centred on the 360 by 48 strip, so the strip acts as the label's
            // background.
            progressLabel.Center = progressImage.Center;
        }
    }
}
