/*
 * Renders a share image for a route segment result in the top ten, drawn over a screenshot that
 * was stored beforehand in the static LastPendingSegmentAccomplishment. CreateImage consumes that
 * pending pair and checks it against the result's segment. It then fills in the segment name,
 * category, type styling, placement text and trophy art for the position, and lets the base
 * Compose capture the panel. When data is missing or mismatched, or the result is outside the top
 * ten, the panel is closed and null is returned.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.Backend.Translation;
using Sydenor.UI.RouteSegments;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Controller;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Composers
{
    public class RouteSegmentAccomplishmentComposer : UitkComposer
    {
        /// <summary>
        /// Callers set this before CreateImage runs; pairing the screenshot with a segment id means
        /// a screenshot is only used for the segment it was recorded with.
        /// </summary>
        public static (Texture2D ScreenShot, string SegmentId) LastPendingSegmentAccomplishment { get; set; }

        private VisualElement background;
        private VisualElement segmentElement;
        private Label segmentName;
        private Label segmentCategory;
        private VisualElement achievementsPart;
        private Label leftText;
        private Label rightText;
        private VisualElement trophyContent;
        private VisualElement trophyGlow;
        private VisualElement trophyImage;

        public override void Init()
        {
            base.Init();
            background = root.AssertQ("Background");
            segmentElement = root.AssertQ("Segment");
            segmentName = segmentElement.AssertQ<Label>("Title");
            segmentCategory = segmentElement.AssertQ<Label>("Tag");
            achievementsPart = root.AssertQ("AchievementsPart");
            leftText = achievementsPart.AssertQ<Label>("LeftText");
            rightText = achievementsPart.AssertQ<Label>("RightText");
            var centerContent = achievementsPart.AssertQ("CenterContent");
            trophyContent = centerContent.AssertQ("Trophy");
            trophyGlow = trophyContent.AssertQ("Glow");
            trophyImage = trophyContent.AssertQ("Image");
        }

        public async Task<Texture2D> CreateImage(RouteSegmentResult result)
        {
            var (backgroundTexture, segmentId) = LastPendingSegmentAccomplishment;
            // Cleared before validation, so each pending screenshot is used at most once, even
            // when this call returns null.
            LastPendingSegmentAccomplishment = (null, null);

            if (result == null || segmentId != result.Segment.Id || backgroundTexture == null || !result.InTop10)
            {
                Close();
                return null;
            }

            var segment = result.Segment;
            SetSegmentType(segment.Type);
            segmentName.text = segment.Name;
            segmentCategory.SetTextOrHide(segment.ClimbCategory);

            background.style.backgroundImage = new StyleBackground(backgroundTexture);

            var position = result.ExpectedResult.Position;// 1-10
            {
                leftText.text = I18n.Get("RouteSegmentFinishedTopLeftPart").ToUpper();
                const string template = "RouteSegmentFinishedTop1";
                // Drops the trailing '1' from the template and appends the position, so position 3
                // yields the key RouteSegmentFinishedTop3 and position 10 yields
                // RouteSegmentFinishedTop10.
                rightText.text = I18n.Get(template.Substring(0, template.Length - 1) + position).ToUpper();
                trophyImage.style.backgroundImage = new StyleBackground(RouteSegmentResources.GetTrophyImage(position));
                trophyGlow.style.backgroundImage = new StyleBackground(RouteSegmentResources.GetTrophyGlowImage(position));
            }

            return await Compose();
        }

        private void SetSegmentType(RouteSegmentType segmentType)
        {
            // Each class is switched on only for its own type and off otherwise, so an element
            // reused across calls never keeps a stale type class, and any other type gets none of
            // them.
            segmentElement.EnableInClassList("type-climb", segmentType == RouteSegmentType.HC);
            segmentElement.EnableInClassList("type-sprint", segmentType == RouteSegmentType.Sprint);
            segmentElement.EnableInClassList("type-rolling", segmentType == RouteSegmentType.Flat);
        }
    }
}
