/*
 * Shows a long-term challenge as a map image with one badge per stage and a progress line between
 * each pair of neighbouring stages, beside a panel for the selected stage. That panel holds a
 * title, a route tile, a description and previous/next arrow buttons. Populate rebuilds the badges
 * and lines from the container data, picks a starting stage and passes it to SelectStage.
 * SelectStage updates the panel texts, the badge highlight and the arrow visibility, then reports
 * the choice to the control component. LayoutChildren sizes the background, the map and the panel,
 * and then places the badges and lines from each stage's relative map coordinates.
 */
using PeldaRia.Utils;
using Design3 = Sydenor.UI.Common.Consts.Colors.Design3;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Route.Tiles;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UI;
using static Sydenor.UI.Common.Consts.Colors;
using static Sydenor.UI.Common.Consts.Fonts;
using static Sydenor.UI.Common.Consts.Measures;
using Color = UnityEngine.Color;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// The selected stage is recorded only through the Selected flag on its badge, so selection
    /// logic and SelectAdjacentStage both rely on the badges built in Populate.
    /// </summary>
    public class LongTermChallengeDetailMapView : SingleDataContainerView<LongTermChallengeMapContainer>
    {
        /// <summary>
        /// Fixed width of the right-hand stage panel, which is also subtracted when working out the
        /// map width.
        /// </summary>
        private const int RoutePreviewWidth = 408;
        /// <summary>
        /// Height shared by the map area and the stage panel; it also becomes the view's own Height
        /// at the end of layout.
        /// </summary>
        private const int PreferredHeight = 888;
        /// <summary>
        /// Gap between map and panel, used while the background reaches its full width of 1376 +
        /// 328 = 1704.
        /// </summary>
        private const int DefaultRouteMapSpacing = 108;
        /// <summary>
        /// Narrower gap, used once the background has to shrink below 1704; in that case the
        /// progress title is also centred.
        /// </summary>
        private const int SmallRouteMapSpacing = 40;
        private const int StageBadgeSize = 48;
        private const string BackgroundGradientPath = "Images/Design3/LongTermChallenge/background-gradient";
        private const string StageOpenGradientBackground = "Images/Design3/LongTermChallenge/stage-open-background";

        private UIImage backgroundGradient;

        private UIRect route;
        private UIRect map;

        private UILabel progressLabel;

        private UICachedRawImageView mapImage;
        private UIRect badgesRect;
        private UIImage opensInBackground;
        private UILabel opensInLabel;
        private UILabel opensInRouteTileLabel;

        private UILabel routeInfoTitle;
        private SimpleButton nextStageButton;
        private SimpleButton previousStageButton;
        private UILabel routeInfoDescription;
        /// <summary>
        /// Keyed by stage Id, so stage Ids must be unique, because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        private Dictionary<string, StageBadgeView> stageBadges = new Dictionary<string, StageBadgeView>();
        private PlaceholderTileView placeholderTile;
        private RouteTileView routeTile;
        private UICachedRawImageView currentStageImage;
        /// <summary>
        /// Holds one bar fewer than there are stages; bar i joins stage i to stage i + 1.
        /// </summary>
        private List<UIProgressBar> linesBetweenStages = new List<UIProgressBar>();
        private LongTermChallengeMapControlComponent controlComponent;

        /// <summary>
        /// Assigned in Populate; SelectStage, layout and the arrow handlers read it, so they assume
        /// Populate has already run.
        /// </summary>
        private LongTermChallengeData challenge;

        public override bool HasNodes()
        {
            // Reports navigable content only once Populate has built at least one stage badge.
            return stageBadges.Count > 0;
        }

        protected override void Awake()
        {
            base.Awake();
            // Created in Awake; SetRoutePreview reads its UnitSystem, and SelectStage reports each
            // stage change to it.
            controlComponent = AddComponent<LongTermChallengeMapControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            backgroundGradient = Create<UIImage>(transform);
            backgroundGradient.name = nameof(backgroundGradient);
            backgroundGradient.Sprite = Resources.Load<Sprite>(BackgroundGradientPath);

            route = Create<UIRect>(transform);
            route.name = nameof(route);
            map = Create<UIRect>(transform);
            map.name = nameof(map);

            progressLabel = LabelFactory.Design3.Create(map.transform, nameof(progressLabel), LabelStyles.Uppercase24,
                Design3.Text.Default, I18n.Get("LongTermChallengeProgressTitle"));

            mapImage = Create<UICachedRawImageView>(map.transform);
            mapImage.name = nameof(mapImage);
            mapImage.LoadRawImage = true;
            // Layout is requested again when the map texture arrives, because badge and line
            // positions scale with mapImage.Size, and SetWidthPreserveAspect depends on the image.
            mapImage.Loaded = () => NeedsLayoutChildren = true;

            opensInBackground = Create<UIImage>(mapImage.transform);
            opensInBackground.name = nameof(opensInBackground);
            opensInBackground.Sprite = Resources.Load<Sprite>(StageOpenGradientBackground);

            opensInLabel = LabelFactory.Design3.Create(opensInBackground.transform, nameof(opensInLabel),
                LabelStyles.Text20Bold, Design3.Text.Muted);

            routeInfoTitle = LabelFactory.Design3.Create(route.transform, nameof(routeInfoTitle),
                LabelStyles.Text24Bold, Design3.Text.Default, I18n.Get("LongTermChallengeCurrentStageTitle"));

            nextStageButton = ButtonFactory.Design3.Create(route.transform, nameof(nextStageButton),
                ButtonStyles.Tertiary.LargeRoundIcon, icon: Resources.Load<Sprite>("Images/Design3/LongTermChallenge/Icons/icon-chevron-right"),
                onClick: () => SelectAdjacentStage(true));
            previousStageButton = ButtonFactory.Design3.Create(route.transform, nameof(previousStageButton),
                ButtonStyles.Tertiary.LargeRoundIcon, icon: Resources.Load<Sprite>("Images/Design3/LongTermChallenge/Icons/icon-chevron-left"), 
                onClick: () => SelectAdjacentStage(false));
            
            routeInfoDescription = LabelFactory.Design3.Create(route.transform, nameof(routeInfoDescription),
                LabelStyles.Text24Bold, Design3.Text.Subtle, I18n.Get("LongTermChallengeCurrentStageDescription", 1));

            routeTile = Create<RouteTileView>(route.transform);
            routeTile.name = nameof(routeTile);
            // Placed as a child of the route tile so it covers the tile; ShowRoutePlaceholder
            // moves it to the last sibling so it draws on top.
            placeholderTile = Create<PlaceholderTileView>(routeTile.transform);
            placeholderTile.name = nameof(placeholderTile);
            
            routeTile.AddComponent<MouseOverPointer>();
            // Clicks are forwarded to the tile's own handler; Navigation later fetches this Button
            // as the tile's Selectable.
            routeTile.AddComponent<Button>().onClick.AddListener(routeTile.OnClicked);

            currentStageImage = Create<UICachedRawImageView>(routeTile.transform);
            currentStageImage.name = nameof(currentStageImage);
            opensInRouteTileLabel = LabelFactory.Design3.Create(routeTile.transform, nameof(opensInRouteTileLabel),
                LabelStyles.Text24Bold, Design3.Text.Default);

            // Badges get their own container under the map image, so Populate can raise the whole
            // group above the line bars created later under the same parent.
            badgesRect = Create<UIRect>(mapImage.transform, nameof(badgesRect));
        }

        /// <summary>
        /// Wraps the route in a tile container using this view's Address and the control
        /// component's unit system. It then swaps the placeholder for the stage image and requests
        /// a new layout.
        /// </summary>
        public void SetRoutePreview(RouteOverview newRoute)
        {
            var container = new RouteTileContainer(Address, new RouteTileViewModel(newRoute));
            routeTile.Set(container, controlComponent.UnitSystem);
            ShowRoutePlaceholder(false);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The placeholder and the stage image are shown in turn, never both: showing one hides the
        /// other.
        /// </summary>
        public void ShowRoutePlaceholder(bool show)
        {
            placeholderTile.SetAsLastSibling();
            placeholderTile.Hidden = !show;
            currentStageImage.Hidden = show;
        }

        private void SelectStage(LongTermChallengeStageData stage, bool userSelected = false, StageBadgeView badge = null)
        {
            // A stage the user has finished shows its completed badge art instead of the normal
            // one.
            currentStageImage.Url = challenge.UserCompletedStage(stage.Id) ? stage.CompletedBadgeUrl : stage.BadgeUrl;
            // The stage image stays hidden until ShowRoutePlaceholder(false) reveals it, for
            // example through SetRoutePreview.
            currentStageImage.Hidden = true;
            var color = currentStageImage.Color;
            // Locked stages are drawn at 60% opacity; unlocked stages are fully opaque.
            color.a = stage.IsUnlocked ? 1f : 0.6f;
            currentStageImage.Color = color;
            opensInRouteTileLabel.Active = !stage.IsUnlocked;
            // Gives a countdown only for a locked stage with an unlock date; for example, an
            // unlock two days ahead gives the "opens in" text with the abbreviated remaining time.
            // Otherwise the text is empty.
            opensInRouteTileLabel.Text = stage.IsUnlocked || stage.UnlockDate == null
                ? string.Empty
                : I18n.Get("LongTermChallengeOpensIn", TimeTextHelper.Abbreviate(stage.UnlockDate.Value - DateTime.UtcNow));

            var (title, description) = GetRoutePreviewTextsForStage(stage);
            routeInfoTitle.Text = title;
            routeInfoDescription.Text = description;

            // Started without awaiting it; userSelected tells the component whether a click or
            // Populate caused the change.
            controlComponent.SelectedStageChanged(stage, userSelected).AsyncCall();
            
            // Every badge is cleared first, so at most one stays selected. With a null badge none
            // is selected, and the arrow buttons then do nothing.
            foreach (var stageBadge in stageBadges)
            {
                stageBadge.Value.Selected = false;
            }

            if (badge != null)
            {
                badge.SetAsLastSibling();
                badge.Selected = true;
            }

            // For example, with 5 stages, index 0 hides the previous arrow and index 4 hides the
            // next arrow; any middle index shows both.
            var index = challenge.Stages.IndexOf(stage);
            previousStageButton.Active = index > 0;
            nextStageButton.Active = index < challenge.Stages.Count - 1;
            
            // The arrow visibility just changed, and Navigation links the tile upward based on it,
            // so navigation must be rebuilt.
            NeedsNavigationUpdate?.Invoke();
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Cases are checked in priority order: completed, then current, then unlocked, then
        /// locked. Stage numbers shown are 1-based, so list index 2 is shown as stage 3.
        /// </summary>
        private (string title, string description) GetRoutePreviewTextsForStage(LongTermChallengeStageData stage)
        {
            if (challenge.UserCompletedStage(stage.Id))
            {
                return (I18n.Get("LongTermChallengeCompletedStageTitle"), I18n.Get("LongTermChallengeCompletedStageDescription"));
            }
            if (stage.Id == challenge.GetCurrentStage()?.Id)
            {
                return (I18n.Get("LongTermChallengeCurrentStageTitle"), I18n.Get("LongTermChallengeCurrentStageDescription", challenge.Stages.IndexOf(stage) + 1));
            }
            if (stage.IsUnlocked)
            {
                return (I18n.Get("LongTermChallengeStageTitle", challenge.Stages.IndexOf(stage) + 1), I18n.Get("LongTermChallengeNextUnlockedStageDescription"));
            }

            return (I18n.Get("LongTermChallengeStageTitle", challenge.Stages.IndexOf(stage) + 1), I18n.Get("LongTermChallengeNextStageDescription", challenge.Stages.IndexOf(stage) + 1));
        }

        protected override void Populate()
        {
            base.Populate();
            
            challenge = ContentContainer.Data.Data;
            mapImage.Url = challenge.MapImageUrl;

            // Old badges and bars are destroyed before rebuilding, so a repeated Populate does not
            // stack duplicates.
            if (!linesBetweenStages.IsNullOrEmpty())
            {
                ClearLines();
            }
            if (!stageBadges.IsNullOrEmpty())
            {
                ClearBadges();
            }

            if (linesBetweenStages == null)
            {
                linesBetweenStages = new List<UIProgressBar>();
            }

            if (stageBadges == null)
            {
                stageBadges = new Dictionary<string, StageBadgeView>();
            }
            
            // After clearing, this creates Stages.Count − 1 bars; for example, 4 stages give
            // line_0 to line_2. The background is Secondary700 at 60% alpha and the fill is
            // orange.
            while (linesBetweenStages.Count < challenge.Stages.Count - 1)
            {
                var lineBetween = Create<UIProgressBar>(mapImage.transform);
                lineBetween.name = $"line_{linesBetweenStages.Count}";
                var backgroundColor = Colors.Design3.Semantic.Secondary700;
                backgroundColor.a = 0.6f;
                lineBetween.BackgroundColor = backgroundColor;
                lineBetween.FillView.BackgroundColor = Colors.Design3.NonContextual.Orange.Default;
                lineBetween.Height = 12;
                linesBetweenStages.Add(lineBetween);
            }

            foreach (var stage in challenge.Stages)
            {
                var badge = Create<StageBadgeView>(badgesRect.transform);
                badge.name = $"badge_{stage.Id}";
                // The completion flag is false when the user data, its stage list or a matching
                // entry is missing. The callback captures this badge, so a click selects its own
                // stage as user-selected.
                badge.Set(stage, challenge.UserData?.Stages?.FirstOrDefault(s => s.Id == stage.Id)?.HasCompleted ?? false,
                    newData => SelectStage(newData, true, badge));
                
                stageBadges.Add(stage.Id, badge);
            }

            var currentSelectedStage = challenge.GetCurrentStage();

            // Starts on the current stage, or on the first stage when there is none, which
            // requires at least one stage.
            var initialStage = currentSelectedStage ?? challenge.Stages[0];

            var nextToUnlockStage = challenge.GetNextToUnlockStage();
            if (nextToUnlockStage != null)
            {
                // The countdown text is set once here and is not refreshed while the view stays
                // open; it is empty for a stage without an unlock date.
                opensInLabel.Text = nextToUnlockStage.UnlockDate == null
                    ? string.Empty
                    : I18n.Get("LongTermChallengeOpensIn", TimeTextHelper.Abbreviate(nextToUnlockStage.UnlockDate.Value - DateTime.UtcNow));
                // If the current stage is already completed, the start moves to the next stage to
                // unlock. For example, with stage 2 done and stage 3 locked, stage 3 is selected.
                if (currentSelectedStage != null && challenge.UserCompletedStage(currentSelectedStage.Id))
                {
                    initialStage = nextToUnlockStage;
                }
            }
            
            // Lines were added under the map image after badgesRect, so it is moved last again to
            // keep the badges drawn above them.
            badgesRect.SetAsLastSibling();
            SelectStage(initialStage, false, stageBadges[initialStage.Id]);
            NeedsNavigationUpdate?.Invoke();
        }

        /// <summary>
        /// Destroys each badge's GameObject and empties the dictionary, so the same instance can be
        /// refilled.
        /// </summary>
        private void ClearBadges()
        {
            if (stageBadges.IsNullOrEmpty())
            {
                return;
            }
            foreach (var stageBadge in stageBadges.Values)
            {
                Destroy(stageBadge.gameObject);
            }
            stageBadges.Clear();
        }

        /// <summary>
        /// Destroys each bar's GameObject and empties the list so Populate can build a fresh set.
        /// </summary>
        private void ClearLines()
        {
            if (linesBetweenStages.IsNullOrEmpty())
            {
                return;
            }
            foreach (var lineBetweenStages in linesBetweenStages)
            {
                Destroy(lineBetweenStages.gameObject);
            }
            linesBetweenStages.Clear();
        }

        /// <summary>
        /// Moves selection one step along the stage list, starting from whichever badge is flagged
        /// as selected.
        /// </summary>
        private void SelectAdjacentStage(bool next)
        {
            var stages = challenge.Stages;
            var currentStage = stageBadges.FirstOrDefault(b => b.Value.Selected);

            // With no badge selected, FirstOrDefault returns a default pair whose Value is null,
            // so nothing happens.
            if (currentStage.Value == null)
            {
                return;
            }
            
            var currentStageId = currentStage.Key;
            var currentIndex = stages.FindIndex(s => s.Id == currentStageId);

            // For example, index 2 moves to 3 for next and to 1 for previous. A target outside the
            // list, such as −1 or Count, is ignored.
            var targetIndex = next ? currentIndex + 1 : currentIndex - 1;

            if (targetIndex >= 0 && targetIndex < stages.Count)
            {
                var targetStage = stages[targetIndex];
                var targetBadge = stageBadges[targetStage.Id];
                SelectStage(targetStage, true, targetBadge);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Keeps a 40 px margin each side, capped at 1704. For example, Width 1500 gives 1420,
            // so the 40 px gap applies and the map is 1420 − 408 − 40 − 80 = 892 wide. Width 2000
            // gives 1704 and a map of 1708 − 408 − 108 − 80 − 4 = 1108.
            backgroundGradient.Width = Mathf.Min(Width - 80, 1376 + 328);
            // The gradient is 1776 tall, twice the map height, so it extends well past the visible
            // area.
            backgroundGradient.Height = PreferredHeight + 888;
            backgroundGradient.CenterX = Width / 2;
            var routeMapSpacing = backgroundGradient.Width < 1376 + 328
                ? SmallRouteMapSpacing
                : DefaultRouteMapSpacing;
            map.Size = new Vector2(backgroundGradient.Width - RoutePreviewWidth - routeMapSpacing - 80, PreferredHeight);
            map.Left = backgroundGradient.Left + 40;

            progressLabel.TrimSize();
            progressLabel.Top = 40;
            if (routeMapSpacing == SmallRouteMapSpacing)
            {
                progressLabel.CenterX = map.Width / 2;
            }
            else
            {
                progressLabel.Left = 40;
            }

            mapImage.SetWidthPreserveAspect(map.Width);
            mapImage.CenterX = map.Width / 2;
            // The map image is centred in the map area but shifted 20 px down, leaving room for
            // the progress title at the top.
            mapImage.CenterY = map.Height / 2 + 20;

            // Must run after mapImage is sized, since badge and line positions scale with
            // mapImage.Size.
            LayoutBadgesAndLines();

            routeInfoTitle.TrimSize();
            routeInfoDescription.TrimSize(408);

            route.Size = new Vector2(RoutePreviewWidth, PreferredHeight);
            // The panel sits to the right of the map, separated by the gap chosen above, and
            // starts 86 px down.
            route.Left = map.Right + routeMapSpacing;
            route.Top = 86;

            previousStageButton.Left = 0;
            nextStageButton.Right = route.Width;

            // The title is centred on the row of arrow buttons, between them.
            routeInfoTitle.CenterY = previousStageButton.Height / 2;
            routeInfoTitle.CenterX = route.Width / 2;

            routeTile.Size = Measures.Tiles.MediumTileSize;
            placeholderTile.Size = routeTile.Size;
            routeTile.Top = previousStageButton.Bottom + 24;
            // The tile lays out its children here so RatingViewTop is current before the countdown
            // label is placed from it.
            routeTile.LayoutChildrenIfNeeded();
            routeInfoDescription.Top = routeTile.Bottom + 24;

            currentStageImage.Size = new Vector2(64, 64);
            currentStageImage.Top = 12;
            currentStageImage.Left = 12;
            
            opensInRouteTileLabel.TrimSize();
            opensInRouteTileLabel.Left = 24;
            opensInRouteTileLabel.Bottom = routeTile.RatingViewTop - 24;
            
            var nextToUnlockStage = challenge.GetNextToUnlockStage();
            // The pill under the badge is hidden when there is no stage waiting to unlock or that
            // stage has no date.
            if (nextToUnlockStage?.UnlockDate == null)
            {
                opensInBackground.Active = false;
            }
            else
            {
                var badge = stageBadges[nextToUnlockStage.Id];
                opensInLabel.TrimSize();
                opensInBackground.Active = true;
                opensInBackground.SetAsLastSibling();
                // The pill gets 24 px of padding each side of the label, is 32 px tall, is centred
                // under the pending stage's badge and sits 3 px below it.
                opensInBackground.Size = new Vector2(opensInLabel.Width + 48, 32);
                opensInBackground.CenterX = badge.CenterX;
                opensInBackground.Top = badge.Bottom + 3;
                opensInLabel.Center = opensInBackground.Size / 2;
            }

            // The view's height follows only the map area (888); the taller gradient and the panel
            // do not extend it.
            Height = map.Height;
        }

        private void LayoutBadgesAndLines()
        {
            // Returns without placing anything unless there are both badges and bars.
            if (stageBadges.IsNullOrEmpty() || linesBetweenStages.IsNullOrEmpty())
            {
                return;
            }
            
            stageBadges.ForEach(badge =>
            {
                var data = challenge.Stages.FirstOrDefault(s => s.Id == badge.Key);
                if (data == null)
                {
                    return;
                }
                badge.Value.Size = new Vector2(StageBadgeSize, StageBadgeSize);
                // Relative positions are fractions of the image size. For example, 0.25 on an 800
                // px wide image gives 200 − 24 = 176, which centres the 48 px badge on that point.
                badge.Value.Left = (float)data.RelativeBadgePositionX * mapImage.Size.x - (float)StageBadgeSize / 2;
                badge.Value.Top = (float)data.RelativeBadgePositionY * mapImage.Size.y - (float)StageBadgeSize / 2;
            });
            
            for (var i = 0; i < linesBetweenStages.Count; i++)
            {
                // Guards against having more bars than stage pairs.
                if (i + 1 >= challenge.Stages.Count)
                {
                    break;
                }

                var currentStage = challenge.Stages[i];
                var nextStage = challenge.Stages[i + 1];

                var x1 = (float)currentStage.RelativeBadgePositionX * mapImage.Size.x;
                var y1 = (float)currentStage.RelativeBadgePositionY * mapImage.Size.y;
                var x2 = (float)nextStage.RelativeBadgePositionX * mapImage.Size.x;
                var y2 = (float)nextStage.RelativeBadgePositionY * mapImage.Size.y;

                // Distance and angle between two badge centres. The y difference is negated
                // because positions grow downward while the z rotation turns counterclockwise; a
                // step from (100,100) to (200,200) gives −45°, pointing down-right.
                var distance = Mathf.Sqrt(Mathf.Pow(x1 - x2, 2) + Mathf.Pow(y1 - y2, 2));
                var angle = Mathf.Atan2(-(y2 - y1), x2 - x1);

                linesBetweenStages[i].Width = distance;
                // With a left-middle pivot, the bar starts at the first badge's centre and rotates
                // around that point toward the next badge.
                linesBetweenStages[i].RectTransform.pivot = new Vector2(0, 0.5f);
                linesBetweenStages[i].Position = new Vector2(x1, y1);
                linesBetweenStages[i].RectTransform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
                // A bar is filled completely when the stage it leads to is completed, and left
                // empty otherwise; partial fill is never used.
                linesBetweenStages[i].Value = challenge.UserCompletedStage(nextStage.Id) ? 1 : 0;
            }
        }

        /// <summary>
        /// Links the route tile and the two arrows. Up from the tile goes to the previous arrow
        /// while it is visible, otherwise to the next arrow. The arrows lead up and the tile leads
        /// down to the surrounding rects, which are null when there are no surroundings.
        /// </summary>
        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            var firstNode = navigation.Add(routeTile.GetComponent<Selectable>());
            var secondNode = navigation.Add(previousStageButton.ButtonComponent);
            var thirdNode = navigation.Add(nextStageButton.ButtonComponent);

            firstNode.Up(previousStageButton.Active ? secondNode : thirdNode)
                .Down(surroundings?.BottomRect)
                .Left(secondNode).Right(thirdNode);
            
            secondNode.Up(surroundings?.TopRect).Down(firstNode).Right(thirdNode);
            
            thirdNode.Up(surroundings?.TopRect).Down(firstNode).Left(secondNode);
        }
    }
}
