/*
 * Builds the career detail screen: a vertically scrolling page with a back button, title,
 * description, a more-info button, the current level, the level distribution graph, lifetime
 * experience and a career timeline. Awake attaches a controller component that reads career data
 * and sends it back through the public Set methods. Those methods use views created in Initialize,
 * so they only work after Initialize has run. Timeline changes set NeedsLayoutChildren, so
 * LayoutChildren restacks the page and resizes the scroll content.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Settings;
using Sydenor.UI.Career.Levels;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Sys.RemoteAnalytics;

namespace Sydenor.UI.UserProfile.Career {
    public abstract class CareerDetailScreenBase : BaseWorkoutScreen , IScaling<DashboardScaling> {

        private const string IconPath = "Images/Workouts/Icons/icon-launch";

        private CareerDetailScreenController controller;
        private UIScrollView contentScrollView;
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        protected CurrentCareerLevelView CareerLevelView;
        protected CareerDistributionView DistributionView;
        protected LifetimeExperienceView LifetimeExperienceView;
        private UILabel timelineLabel;
        
        protected UIIconButton BackButton;
        protected UIButton MoreInfoButton;
        protected Sydenor.UI.UserProfile.Career.Timeline.CareerTimelineView CareerTimelineView;

        public override string DisplayName => I18n.Other.Get("myCareer");

        protected override void Awake() {
            base.Awake();
            // The controller is a sibling component on the same object, and it finds this screen
            // with GetComponent in its own Awake.
            controller = this.AddComponent<CareerDetailScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();
            CloseOnEscape = true;
            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // Only the vertical scroll bar object is removed; the content still scrolls
            // vertically.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);
            BackButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            BackButton.name = "BackButton";
            BackButton.OnClick.AddListener(Close);
            titleLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "titleLabel", LabelStyles.Display84, Colors.Design3.Text.Default, I18n.Other.Get("myCareer").ToUpper());
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            descriptionLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "descriptionLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted, I18n.Other.Get("careerDescription"));
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            // When an external browser may be used, the button gets a right-hand icon, analytics
            // ids and a click handler. Otherwise it has no icon and no handler and is made
            // non-interactable, so its label stays visible but does nothing.
            if (AppConfig.CanUseExternalBrowser) {
                MoreInfoButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Other.Get("moreInfoAtSydenor"), Resources.Load<Sprite>(IconPath), ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Right);
                MoreInfoButton.GetAnalytics().Init("CareerDetail_MoreInfoButton", "CareerDetailScreen_MoreInfoButton");
                MoreInfoButton.OnClick.AddListener(OnMoreInfoButtonClicked);
            } else {
                MoreInfoButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Other.Get("moreInfoAtSydenor"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
                MoreInfoButton.ButtonComponent.interactable = false;
            }
            MoreInfoButton.name = "MoreInfoButton";
            MoreInfoButton.Image.Size = MoreInfoButton.Image.NativeSize / 2;
            MoreInfoButton.SetPreferredWidth();
            CareerLevelView = Create<CurrentCareerLevelView>(contentScrollView.Content.transform);
            CareerLevelView.name = "CareerLevelView";
            DistributionView = Create<CareerDistributionView>(contentScrollView.Content.transform);
            DistributionView.name = "DistributionView";
            LifetimeExperienceView = Create<LifetimeExperienceView>(contentScrollView.Content.transform);
            LifetimeExperienceView.name = "LifetimeExperienceView";
            timelineLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "timelineLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Other.Get("careerTimeline").ToUpper());
            timelineLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            timelineLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            timelineLabel.Alignment = TextAnchor.MiddleLeft;
            CareerTimelineView = Create<Sydenor.UI.UserProfile.Career.Timeline.CareerTimelineView>(contentScrollView.Content.transform);
            // Timeline item changes only request a relayout here; subclasses extend this through
            // the virtual OnTimelineViewItemsChanged.
            CareerTimelineView.ItemsChanged = OnTimelineViewItemsChanged;
        }

        /// <summary>
        /// levelNumber is the 1-based level shown in the level view. croppedLevelNum is that number
        /// capped to the distribution length, and the graph uses it to pick the highlighted bar.
        /// </summary>
        public void SetCareerData(Backend.Career.Levels.CareerMainLevelData currentMainLevel, int levelNumber, int croppedLevelNum, System.DateTime? completionDateUtc, int userExperiencePercentile) {
            CareerLevelView.Set(currentMainLevel.BadgeData.Url, currentMainLevel.Title.ToUpper(), levelNumber, currentMainLevel.GetColor(), completionDateUtc);
            DistributionView.SetUserCareerData(croppedLevelNum, currentMainLevel, userExperiencePercentile);
        }

        public void SetDistributionGraphData(float[] userLevelDistributionData) {
            DistributionView.SetStatisticalData(userLevelDistributionData);
        }
        
        public void SetLifetimeExperience(int value) {
            LifetimeExperienceView.Set(value);
        }

        public void SetCareerTimelineData(Backend.Career.CareerManager careerManager) {
            CareerTimelineView.SetTimelineData(careerManager);
            // The timeline's height feeds the scroll content height, so new timeline data has to
            // trigger a relayout.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The previous interactable state is saved and the button is disabled, so repeat clicks
        /// cannot start a second redirect while the URL is fetched; the activity indicator covers
        /// the wait.
        /// </summary>
        protected async void OnMoreInfoButtonClicked() {
            var moreInfoButtonPreviewInteractableState = MoreInfoButton.Interactable;
            MoreInfoButton.Interactable = false;
            ShowActivityIndicator();

            await controller.RedirectToCareerInfo();

            // The screen can be closed during the await; returning here keeps the code from
            // touching destroyed views.
            if (IsDestroyed()) {
                return;
            }

            MoreInfoButton.Interactable = moreInfoButtonPreviewInteractableState;
            HideActivityIndicator();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The scroll view fills the area under the top bar and is anchored at that bar's
            // bottom edge. Its content matches the screen width and gets its height at the end of
            // this method.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0, 0.5f, 0, 0, topBar.Bottom);

            // top is a running cursor down the content, and each stacked element goes 48 below the
            // previous one's bottom. The left column starts at x 160, and the back button is
            // centred at x 80 inside that margin.
            var top = 0.0f;
            BackButton.CenterX = 80;
            BackButton.CenterY = top + 120;
            // The more-info button keeps the same 160 margin on the right and shares the back
            // button's row with the title.
            MoreInfoButton.Right = Width - 160;
            MoreInfoButton.CenterY = BackButton.CenterY;
            titleLabel.TrimSize();
            titleLabel.Left = 160;
            titleLabel.CenterY = BackButton.CenterY;
            top = titleLabel.Bottom;
            descriptionLabel.TrimSize(FromReferenceWidth(784));
            descriptionLabel.Left = 160;
            descriptionLabel.Top = top + 48;
            top = descriptionLabel.Bottom;
            CareerLevelView.Width = FromReferenceWidth(784);
            CareerLevelView.Left = 160;
            CareerLevelView.Top = top + 48;
            top = CareerLevelView.Bottom;
            // Lifetime experience and the distribution graph share the career level view's row and
            // are centred on it vertically, so top is not advanced for them.
            LifetimeExperienceView.Width = FromReferenceWidth(240);
            LifetimeExperienceView.CenterY = CareerLevelView.CenterY;
            LifetimeExperienceView.Right = Width - 160;
            DistributionView.Width = FromReferenceWidth(512);
            // The graph is centred in the gap between its two row neighbours. For example, a level
            // view ending at 944 and a lifetime view starting at 1520 put its centre at 1232.
            DistributionView.CenterX = (CareerLevelView.Right + LifetimeExperienceView.Left) / 2; 
            DistributionView.CenterY = CareerLevelView.CenterY;
            timelineLabel.TrimSize();
            timelineLabel.Position = new Vector2(160, top + 48);
            top = timelineLabel.Bottom;
            // Width minus 320 leaves the same 160 margin on both sides as the left column.
            CareerTimelineView.Width = Width - 320;
            CareerTimelineView.CenterX = Width / 2;
            CareerTimelineView.Top = top + 40;
            CareerTimelineView.SetPreferredHeight();
            // Content height ends 96 below the timeline, so the scroll range reaches the last
            // timeline item with padding.
            contentScrollView.Content.Height = CareerTimelineView.Bottom + 96;
        }

        protected virtual void OnTimelineViewItemsChanged() {
            NeedsLayoutChildren = true;
        }

        Vector2Int? IScaling.MinimumReferenceResolution {
            get {
                return new Vector2Int(1300, 810);
            }
        }
    }
}
