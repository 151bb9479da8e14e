using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Controller;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.Tiles.Widgets;
using UnityEngine;

namespace Sydenor.UI.Challenge.Content
{
    /// <summary>
    /// Shared detail header: a badge centred in the space right of the main box, with sunbeams
    /// behind it.
    /// </summary>
    public abstract class BaseChallengeDetailHeaderView<T> : ProgressDetailHeaderView<DetailPageHeaderContainer<T>> where T : BaseTileViewModel
    {
        private const float BadgeSize = 320;
        private const float BadgeBoxSpacing = 48;
        private Texture defaultBadgeTexture;
        private const float SunbeamsSize = 600;
        
        protected Texture DefaultBadge => defaultBadgeTexture ??= Resources.Load<Texture2D>("Images/Design3/Tiles/image-challenge-placehoder");

        protected UICachedRawImageView badge;
        protected SunbeamsView         sunbeams;
        
        protected override void Initialize()
        {
            base.Initialize();

            badge = global::PeldaRia.UI.UIRect.Create<UICachedRawImageView>(transform, "badge");
            badge.Size = new Vector2(BadgeSize, BadgeSize);
            badge.Texture = DefaultBadge;
            // Moved to the first sibling so it draws beneath the header's text and other content.
            badge.SetAsFirstSibling();

            sunbeams = global::PeldaRia.UI.UIRect.Create<SunbeamsView>(transform, "sunbeams");
            sunbeams.SetAsFirstSibling();

        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            topText.TrimSize();

            badge.SetWidthPreserveAspect(BadgeSize);

            // Centred vertically on the main box: a bottom-right corner at y 300 puts the badge
            // centre at 150.
            badge.CenterY = MainBoxBottomRightCorner.y * 0.5f;

            // With HorizontalSpace 1600 and the corner at x 1000, 552 is left, so the badge
            // centres at 1000 + 48 + 276 = 1324.
            var horizontalSpaceLeft = HorizontalSpace - MainBoxBottomRightCorner.x - BadgeBoxSpacing;
            badge.CenterX = MainBoxBottomRightCorner.x + BadgeBoxSpacing + horizontalSpaceLeft/2;

            sunbeams.Size = new Vector2(SunbeamsSize, SunbeamsSize);
            // Sized after the badge is placed so both share one centre.
            sunbeams.Center = badge.Center;
        }
    }


    public class ChallengeFormatter
    {
        readonly ChallengeItem data;
        public ChallengeFormatter(ChallengeItem data)
        {
            this.data = data;
        }
        public ApiBaseFormatter JoinedRiders => new RegisteredUsers(data.RacersCount);
        public ApiBaseFormatter SegmentCount => new SegmentCount(data.ChallengeSegments.Count);
        public ApiBaseFormatter Experience => new Experience(data.Experience);
        /// <summary>
        /// Coins are hidden when the count is zero or negative.
        /// </summary>
        public Coins Coins => new Coins(data.Coins) { ShouldShow = data.Coins > 0 };
        public ApiBaseFormatter Progress => new ChallengeProgress(data);
    }
}
