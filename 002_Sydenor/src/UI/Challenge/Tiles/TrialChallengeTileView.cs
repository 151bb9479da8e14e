/*
 * Renders the trial challenge as a content tile with reward and badge artwork, Joined or Done
 * tags, a progress attribute, a progress bar, and a sunbeams effect shown on completion.
 * Initialize builds the children once. Set stores the container, refreshes task completion from
 * the trial challenge manager, updates each child, then flags a relayout. LayoutChildren positions
 * every child from the tile's width, height and LargeTile alone, with separate fixed offsets for
 * large and small tiles.
 */
using System;
using System.Linq;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.Backend.Translation;
using Sydenor.UI.Challenge.Common;
using static Sydenor.UI.Common.Consts.Colors.Design3.NonContextual;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Common.Views;
using UnityEngine;

namespace Sydenor.UI.Challenge.Tiles
{
    public class TrialChallengeTileView : AdvancedTileView, ISettableTile<TrialChallengeTileContainer>
    {
        /// <summary>
        /// The detail header view also reads these paths, so the tile and the detail page show the
        /// same artwork.
        /// </summary>
        public const string TrialChallengeBadgePath = "Images/Design3/TrialChallenge/welcome-challenge-badge";
        public const string TrialChallengeRewardPath = "Images/Design3/TrialChallenge/welcome-challenge-jersey";

        private TileTagView                joinedTag;
        private TileTagView                completedTag;
        private global::PeldaRia.UI.UIImage        badgeImage;
        private global::PeldaRia.UI.UIImage        rewardImage;
        private SunbeamsView               sunbeams;
        /// <summary>
        /// Large tiles trim the title to a fixed 400; small ones trim it to the tile width less 48.
        /// </summary>
        protected override float           TitleTrimSize => LargeTile ? 400 : Width - 48;
        private           ProgressBarView  progressBarView;
        private ITrialChallengeManager     trialChallengeManager;
        private           float            BadgeSize    => LargeTile ? 220 : 180;
        private           float            RewardSize   => LargeTile ? 280 : 200;
        private           float            SunbeamsSize => LargeTile ? 400 : 320;
        /// <summary>
        /// Hides the base property with a typed view; the getter yields null when the base holds
        /// some other container type.
        /// </summary>
        new public        TrialChallengeTileContainer Data
        {
            get => base.Data as TrialChallengeTileContainer;
            set => base.Data = value;
        }
        protected override void Awake()
        {
            base.Awake();
            trialChallengeManager = Caliburn.Micro.IoC.Get<ITrialChallengeManager>();
        }
        protected override void Initialize()
        {
            // Assigned before base.Initialize runs, from the badge resource blurred at 100 by 100.
            placeholderTexture = Sydenor.UI.Common.Tiles.Utils.TextureBlur.GetBlurredTexture(UnityEngine.Resources.Load<UnityEngine.Texture2D>(TrialChallengeBadgePath), new UnityEngine.Vector2Int(100, 100), 5); 
            base.Initialize();

            // Children are created back to front: sunbeams, then reward, then badge. Later ones
            // draw over earlier ones, and the progress bar, created last, sits above all three.
            sunbeams = global::PeldaRia.UI.UIRect.Create<SunbeamsView>(transform, "sunbeams");

            rewardImage               = global::PeldaRia.UI.UIRect.Create<global::PeldaRia.UI.UIImage>(transform, "rewardImage");
            rewardImage.PreserveAspect = true;
            rewardImage.Sprite         = UnityEngine.Resources.Load<UnityEngine.Sprite>(TrialChallengeRewardPath);

            badgeImage               = global::PeldaRia.UI.UIRect.Create<global::PeldaRia.UI.UIImage>(transform, "badgeImage");
            badgeImage.PreserveAspect = true;
            badgeImage.Sprite         = UnityEngine.Resources.Load<UnityEngine.Sprite>(TrialChallengeBadgePath);

            joinedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("JoinedTag").ToUpper(), Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.Eucalyptus.Default, Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.DarkInkBlue.Default, Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.DarkInkBlue.Default);
            completedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag").ToUpper(), Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.JonquilYellow.Default, Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.DarkInkBlue.Default, Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.DarkInkBlue.Default);

            progressBarView = global::PeldaRia.UI.UIRect.Create<ProgressBarView>(transform, "progressBarView");
        }
        public void Set(TrialChallengeTileContainer dataContainer, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            var trialChallenge = dataContainer.Data?.Data;
            // With no trial challenge inside the container, the tile is left unchanged, including
            // its previous Data.
            if (trialChallenge == null)
            {
                return;
            }

            Data = dataContainer;
            // Refreshed before any count or tag is computed, so everything below uses the
            // manager's stored completions.
            trialChallenge.UpdateTaskCompletionStatus(trialChallengeManager.LoadCompletedTasks());
            SetDetailPageAddress(DetailAddress.TrialChallenge.Page);

            joinedTag.Set(I18n.Get("JoinedTag"));
            completedTag.Set(I18n.Get("DoneTag"));

            SetTitle(I18n.Get("welcomeChallengeTitle"));
            SetSubtitle(ChallengeTimeHelper.GetTrialChallengeTimeStatusText(dataContainer.Data.TrialExpiresIn));

            var itemFormatter = new TrialChallengeFormatter(trialChallenge);

            ClearAttributes();
            AddAttribute(itemFormatter.Progress);

            var isChallengeCompleted = trialChallenge.Tasks.All(t => t.IsCompleted);
            // Exactly one of the two tags is visible at a time.
            joinedTag.Active = !isChallengeCompleted;
            completedTag.Active = isChallengeCompleted;
            joinedTag.Set(I18n.Get("JoinedTag"));
            completedTag.Set(I18n.Get("DoneTag"));

            // Example: 4 tasks with 1 complete gives Set(4, 1). The sunbeams appear only once all
            // 4 are done.
            progressBarView.Set(trialChallenge.Tasks.Count, trialChallenge.Tasks.Count(task => task.IsCompleted));
            sunbeams.Active = isChallengeCompleted;
            NeedsLayoutChildren = true;
        }
        private void LayoutProgressView()
        {
            // Example for a large tile 600 wide: the bar is 504 wide, starts at 48, and ends 40
            // above the tile's lower edge.
            var padding = LargeTile ? 48f : 24f;
            
            // Height comes from trimming to content, so only width and position are set here.
            progressBarView.TrimHeight();
            progressBarView.Width  = Width - 2 * padding;
            progressBarView.Left   = padding;
            progressBarView.Bottom = Height - (LargeTile ? 40 : 24);
        }
        private void LayoutRewardImage()
        {
            rewardImage.Size = new Vector2(RewardSize, RewardSize);
            rewardImage.Top  = LargeTile ? 72 : 20;

            // Large tiles anchor the reward from the right edge so it follows the tile width;
            // small tiles use a fixed left offset.
            if (LargeTile)
            {
                rewardImage.Right = Width - 150;
                return;
            }

            rewardImage.Left = 54;
        }
        private void LayoutBadgeImage()
        {
            badgeImage.Size = new Vector2(BadgeSize, BadgeSize);
            badgeImage.Top  = LargeTile ? 172 : 76;

            if (LargeTile)
            {
                badgeImage.Right = Width - 40;
                return;
            }

            // On a small tile the reward spans x 54 to 254 and the badge spans 174 to 354. The
            // badge therefore overlaps the reward's right part and sits 56 lower.
            badgeImage.Left = 174;
        }
        private void LayoutSunbeams()
        {
            sunbeams.Size = new Vector2(SunbeamsSize, SunbeamsSize);

            // Large tiles centre the sunbeams 230 in from the right and bottom edges. Small tiles
            // centre them horizontally at a fixed height of 154.
            sunbeams.CenterX = LargeTile ? Width - 230 : Width / 2;
            sunbeams.CenterY = LargeTile ? Height - 230 : 154;
        }
        protected override void LayoutChildren()
        {
            // The four helpers depend only on the tile's size and LargeTile, not on each other, so
            // their order does not affect the result.
            base.LayoutChildren();

            LayoutRewardImage();
            LayoutBadgeImage();
            LayoutSunbeams();
            LayoutProgressView();
        }
    }
}
