/*
 * Welcome screen shown before the tutorial ride. It has a background, the shared rendered rider
 * model on the right with a name badge above it, a logo and a close button, and a vertical scroll
 * column. The column holds a welcome line, a rider type description, up to three avatar part
 * previews and a start ride button. Awake attaches WelcomeToSydenorScreenController. The
 * controller turns the loader on, fills the username, awaits the avatar setup, passes it to
 * SetupModel, and then turns the loader off again. ToggleLoading swaps the loader and the content
 * and rebuilds navigation, while LayoutChildren positions everything from the screen's size. The
 * rider model view is a shared instance borrowed for this screen: Initialize and OnEnable parent
 * it here, and OnDestroy destroys it only if this screen still holds it.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;

#nullable enable

namespace Sydenor.UI.Tutorial
{
    /// <summary>
    /// Screen responsible for introducing the rider the app before triggering the tutorial ride.
    /// </summary>
    public class WelcomeToSydenorScreen : BaseWorkoutScreen, INavigableScreen
    {
        /// <summary>
        /// These are the model view's sizes at a screen height of 1080. LayoutChildren scales them:
        /// at height 720 the ratio is 0.667, giving 352 by 580.
        /// </summary>
        private const float ModelViewReferenceWidth = 528f;
        private const float ModelViewReferenceHeight = 870f;
        private const string BackgroundImagePath = "Images/Design3/Garage/background-gradients";
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";
        private const string CloseButtonIconPath = "Images/Workouts/Icons/icon-close-dialog";

        /// <summary>
        /// This hides the base Controller with the typed one. It stays null until Awake runs.
        /// </summary>
        public new WelcomeToSydenorScreenController Controller { get; private set; } = null!;

        /// <summary>
        /// The background image.
        /// </summary>
        private UIImage backgroundImage = null!;

        /// <summary>
        /// The model view of the user's avatar.
        /// </summary>
        private BaseModelView modelView = null!;

        /// <summary>
        /// The view displayed while the screen is still loading.
        /// </summary>
        private LoadingView loadingView = null!;

        /// <summary>
        /// Container view for the riderNameLabel.
        /// </summary>
        private UIView riderNameView = null!;

        /// <summary>
        /// The label displaying the rider's name.
        /// </summary>
        private UILabel riderNameLabel = null!;

        /// <summary>
        /// The Sydenor logo.
        /// </summary>
        private UIImage sydenorLogo = null!;

        /// <summary>
        /// Close button for the screen.
        /// </summary>
        private SimpleButton closeButton = null!;

        /// <summary>
        /// The scroll view containing the content.
        /// </summary>
        private UIScrollView contentScrollView = null!;

        /// <summary>
        /// The welcome label.
        /// </summary>
        private UILabel welcomeLabel = null!;

        /// <summary>
        /// Label describing the rider's type.
        /// </summary>
        private UILabel riderTypeDescriptionLabel = null!;

        /// <summary>
        /// The "Weʼve picked a few things for you" label.
        /// </summary>
        private UILabel pickedForYouLabel = null!;

        /// <summary>
        /// The preview for the rider's frame part.
        /// </summary>
        private PartPreview framePreview = null!;

        /// <summary>
        /// The preview for the rider's jersey part.
        /// </summary>
        private PartPreview jerseyPreview = null!;

        /// <summary>
        /// The preview for the rider's helmet part.
        /// </summary>
        private PartPreview helmetPreview = null!;

        /// <summary>
        /// The start ride button.
        /// </summary>
        private SimpleButton startRideButton = null!;

        /// <summary>
        /// The navigation component used to navigate between sections of the screen.
        /// </summary>
        private UINavigation navigation = null!;

        protected override void Awake()
        {
            base.Awake();

            // Initialize binds startRideButton to Controller.StartTutorialRide, so Controller has
            // to be assigned before Initialize runs.
            Controller = AddComponent<WelcomeToSydenorScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The base top bar is removed; this screen places its own close button and logo at the
            // top instead.
            Destroy(topBar.gameObject);

            CloseOnEscape = true;

            backgroundImage = UIRect.Create<UIImage>(transform);
            backgroundImage.name = nameof(backgroundImage);
            backgroundImage.Sprite = Resources.Load<Sprite>(BackgroundImagePath);

            // The shared model view is borrowed, not created, and it is moved under this screen.
            modelView = RenderedRiderModelView.SharedInstance;
            modelView.Parent = transform;
            modelView.Active = true;

            riderNameView = UIRect.Create<UIView>(transform);
            riderNameView.name = nameof(riderNameView);
            riderNameView.BackgroundColor = Colors.Design3.Background.Inset;
            riderNameLabel = LabelFactory.Design3.Create(riderNameView.transform, nameof(riderNameLabel), LabelStyles.Text36Bold, Colors.Design3.Text.Default);

            sydenorLogo = UIRect.Create<UIImage>(transform);
            sydenorLogo.name = nameof(sydenorLogo);
            sydenorLogo.Sprite = Resources.Load<Sprite>(SydenorLogoPath);
            sydenorLogo.Size = new Vector2(238, 34);

            closeButton = ButtonFactory.Design3.Create(transform, nameof(closeButton), ButtonStyles.Close.LargeDark, icon: Resources.Load<Sprite>(CloseButtonIconPath), action: Close);
            closeButton.name = nameof(closeButton);

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = nameof(contentScrollView);
            contentScrollView.Horizontal = false;
            // With horizontal scrolling off and the scrollbar destroyed, the content scrolls
            // vertically and no bar is shown.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            welcomeLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, nameof(welcomeLabel), LabelStyles.Display72, Colors.Design3.Text.Default, I18n.Get("WelcomeToSydenor"));
            // This label starts empty and gets its text only from SetRiderType.
            riderTypeDescriptionLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, nameof(riderTypeDescriptionLabel), LabelStyles.Text32Bold, Colors.Design3.Text.Muted);
            pickedForYouLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, nameof(pickedForYouLabel), LabelStyles.Uppercase22, Colors.Design3.Text.Muted, I18n.Get("PickedForYou"));

            framePreview = UIRect.Create<PartPreview>(contentScrollView.Content.transform);
            framePreview.name = nameof(framePreview);

            jerseyPreview = UIRect.Create<PartPreview>(contentScrollView.Content.transform);
            jerseyPreview.name = nameof(jerseyPreview);

            helmetPreview = UIRect.Create<PartPreview>(contentScrollView.Content.transform);
            helmetPreview.name = nameof(helmetPreview);

            // StartTutorialRide closes this screen and dispatches StartTutorialCommand with the
            // route id from SetTutorialData. That id is 0 if SetTutorialData was never called.
            startRideButton = ButtonFactory.Design3.Create(contentScrollView.Content.transform, nameof(startRideButton), ButtonStyles.Accent.XLarge, I18n.Get("StartYourFirstRideButton"), action: Controller.StartTutorialRide);

            loadingView = UIRect.Create<LoadingView>(transform);
            loadingView.name = nameof(loadingView);
            // The loader starts hidden; the controller's LoadData turns it on with
            // ToggleLoading(true).
            loadingView.Active = false;

            // The navigation stays empty until UpdateNavigation fills it.
            navigation = AddComponent<UINavigation>();
        }

        /// <summary>
        /// Setup the user's avatar model.
        /// </summary>
        public async Task SetupModel(UserAvatarSetup setup, CancellationToken ct = default)
        {
            // The previews are started without being awaited. Each one decides its Active flag
            // before its first await, so the visibility is known by the time the model setup
            // finishes, but the images and titles may arrive later.
            SetPreviewPart(setup, "frame", framePreview).AsyncCall();
            SetPreviewPart(setup, "jersey", jerseyPreview).AsyncCall();
            SetPreviewPart(setup, "helmet", helmetPreview).AsyncCall();
            await modelView.Setup(setup, ct);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Set the preview of the part (retrieved from the user's avatar setup) of a particular category.
        /// </summary>
        private async Task SetPreviewPart(UserAvatarSetup setup, string category, PartPreview view)
        {
            // The part is the first one whose Category equals the string exactly. If no part
            // matches, the preview is hidden and LayoutChildren skips it.
            var part = setup.Parts.FirstOrDefault(p => p.Category == category);
            if (part is null)
            {
                view.Active = false;
                return;
            }

            view.Active = true;

            // If the controller finds no item, both the URL and the title come back null.
            var (promoImageUrl, title) = await Controller.GetPartPromoImageUrl(part.Id);
            view.SetPart(promoImageUrl, title);
        }

        /// <summary>
        /// Set the rider's username that we show back to the user.
        /// </summary>
        public void SetUsername(string userName)
        {
            // The badge is sized from the label text, so a new name needs a relayout.
            riderNameLabel.Text = userName;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Set the informatoin on the <see cref="RideTutorialRiderType"/>.
        /// </summary>
        public void SetRiderType(RideTutorialRiderType riderType)
        {
            // Default, and any value not listed below, clear the description to an empty string.
            var newValue = string.Empty;
            riderTypeDescriptionLabel.Text = riderType switch
            {
                RideTutorialRiderType.Default => newValue,
                RideTutorialRiderType.Adventure => I18n.Get("RiderTypeAdventureDescription"),
                RideTutorialRiderType.Training => I18n.Get("RiderTypeTrainingDescription"),
                RideTutorialRiderType.Social => I18n.Get("RiderTypeSocialDescription"),
                RideTutorialRiderType.Triathlon => I18n.Get("RiderTypeTriathlonDescription"),
                _ => newValue
            };
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // OnEnable can run before Initialize has assigned modelView; in that case there is
            // nothing to restore yet.
            if (modelView == null)
            {
                return;
            }

            // Restore the correct parent and activation state every time this screen becomes visible.
            modelView.Parent = transform;
            modelView.Active = true;
            // This moves the model view to the first position among this screen's children.
            modelView.SetAsFirstSibling();
            LayoutChildren();
        }

        /// <summary>
        /// Switch between showing the loader or the content of the page.
        /// </summary>
        public void ToggleLoading(bool loading)
        {
            // While loading, the model, name badge and scroll content are hidden, but the logo and
            // close button stay. Navigation is rebuilt because the start ride node depends on
            // whether the scroll view is active.
            loadingView.Active = loading;
            modelView.Active = !loading;
            riderNameView.Active = !loading;
            contentScrollView.Active = !loading;

            NeedsLayoutChildren = true;
            UpdateNavigation();
        }

        protected override void OnDestroy()
        {
            // The shared model view is destroyed only while this screen is its parent. If another
            // parent has taken it, it is left alone.
            if (modelView != null && modelView.Parent == transform)
            {
                RenderedRiderModelView.DestroySharedInstanceImmediate();
            }

            base.OnDestroy();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImage.Size = Size;

            // The scale follows height only. At height 1080 the ratio is 1, so the model is 528 by
            // 870.
            var ratio = Height / 1080;
            modelView.Height = ModelViewReferenceHeight * ratio;
            modelView.Width = ModelViewReferenceWidth * ratio;
            // The model's bottom sits 40 above the screen's bottom, centred at three quarters of
            // the width; at width 1920 that centre is 1440.
            modelView.Bottom = Height - 40;
            modelView.CenterX = Width * 3 / 4;

            riderNameLabel.TrimSize();
            // The label gets 20 of padding on each side and 6 above and below. The badge is
            // centred over the model, 24 above its top.
            riderNameView.Width = riderNameLabel.Width + 40;
            riderNameView.Height = riderNameLabel.Height + 12;
            riderNameLabel.Center = riderNameView.Size / 2;
            riderNameView.CenterX = modelView.CenterX;
            riderNameView.Bottom = modelView.Top - 24;

            closeButton.Top = 40;
            closeButton.Right = Width - 40;

            sydenorLogo.CenterY = closeButton.CenterY;
            sydenorLogo.Left = 40;

            contentScrollView.Width = 840;
            // The scroll view starts 220 from the top and leaves 112 below it; at height 1080 it
            // is 748 tall.
            contentScrollView.Height = Height - 332;
            contentScrollView.Left = 108;
            contentScrollView.Top = 220;

            // All three labels wrap to the scroll view's width of 840.
            welcomeLabel.TrimSize(contentScrollView.Width);

            riderTypeDescriptionLabel.TrimSize(contentScrollView.Width);
            riderTypeDescriptionLabel.Top = welcomeLabel.Bottom + 32;

            pickedForYouLabel.TrimSize(contentScrollView.Width);
            pickedForYouLabel.Top = riderTypeDescriptionLabel.Bottom + 64;

            // Active previews are placed left to right with a 24 gap, and hidden ones take no
            // slot. For example, with no frame, the jersey sits at 0 and the helmet at 192 + 24 =
            // 216.
            var xPos = 0f;

            if (framePreview.Active)
            {
                framePreview.SetPreferredSize();
                framePreview.Top = pickedForYouLabel.Bottom + 24;
                framePreview.Left = xPos;
                xPos = framePreview.Right + 24;
            }

            if (jerseyPreview.Active)
            {
                jerseyPreview.SetPreferredSize();
                jerseyPreview.Top = pickedForYouLabel.Bottom + 24;
                jerseyPreview.Left = xPos;
                xPos = jerseyPreview.Right + 24;
            }

            if (helmetPreview.Active)
            {
                helmetPreview.SetPreferredSize();
                helmetPreview.Top = pickedForYouLabel.Bottom + 24;
                helmetPreview.Left = xPos;
            }

            startRideButton.SetPreferredSize();
            // The button goes 88 below the tallest of the three previews. The heights of hidden
            // previews count toward that maximum too.
            startRideButton.Top = pickedForYouLabel.Bottom + Mathf.Max(framePreview.Height, jerseyPreview.Height, helmetPreview.Height) + 88;

            // The content height ends at the button's bottom, so scrolling reaches the whole
            // button.
            contentScrollView.Content.Height = startRideButton.Bottom;

            loadingView.SetPreferredSize();
            loadingView.Position = Size / 2;
        }

        /// <summary>
        /// Updates all the navigation nodes.
        /// </summary>
        public void UpdateNavigation()
        {
            // The graph is rebuilt from scratch each time, and the close button is always the
            // default node.
            navigation.Clear();

            var defaultNode = navigation.Add(closeButton.ButtonComponent);
            navigation.Default = defaultNode;

            if (contentScrollView.Active)
            {
                var startRideButtonNode = navigation.Add(startRideButton.ButtonComponent);
                // There are at most two nodes. Down or Left from close moves to start ride, and Up
                // or Right from start ride moves back to close.
                defaultNode.Down(startRideButtonNode).Left(startRideButtonNode);
                startRideButtonNode.Up(defaultNode).Right(defaultNode);
            }

            navigation.UpdateTopology();
        }

        /// <summary>
        /// Part tile: a 192-square background with a 160-square icon centred on it, and the part
        /// title below.
        /// </summary>
        private class PartPreview : UIRect
        {
            private static readonly Vector2 BackgroundSize = new Vector2(192, 192);
            private static readonly Vector2 IconSize = new Vector2(160, 160);

            private const string PartPreviewBackgroundPath = "Images/Design3/Tutorial/part-preview-background";

            private UIImage backgroundImage = null!;
            private UICachedRawImageView partIcon = null!;
            private UILabel titleLabel = null!;

            protected override void Initialize()
            {
                base.Initialize();

                backgroundImage = UIRect.Create<UIImage>(transform);
                backgroundImage.name = nameof(backgroundImage);
                backgroundImage.Sprite = Resources.Load<Sprite>(PartPreviewBackgroundPath);

                partIcon = UIRect.Create<UICachedRawImageView>(backgroundImage.transform);
                partIcon.name = nameof(partIcon);
                partIcon.Loaded = PartIconLoaded;
                // The icon stays invisible until PartIconLoaded reports a successful load.
                partIcon.Alpha = 0f;

                // "TITLE" is placeholder text that SetPart replaces.
                titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Display28, Colors.Design3.NonContextual.Orange.Default, "TITLE");
            }

            private void PartIconLoaded()
            {
                if (partIcon.IsLoaded)
                {
                    partIcon.Alpha = 1f;
                    return;
                }

                partIcon.Alpha = 0f;
            }

            public void SetPart(string? promoImageUrl, string? title)
            {
                partIcon.Url = promoImageUrl;
                titleLabel.Text = title;

                SetPreferredSize();

                NeedsLayoutChildren = true;
            }

            public void SetPreferredSize()
            {
                backgroundImage.Size = BackgroundSize;
                partIcon.Size = IconSize;
                titleLabel.TrimSize(BackgroundSize.x);

                // The height runs to the title's bottom as LayoutChildren last placed it, which is
                // 192 + 16 = 208 plus the title's height.
                Size = new Vector2(BackgroundSize.x, titleLabel.Bottom);
            }

            protected override void LayoutChildren()
            {
                base.LayoutChildren();

                partIcon.Center = backgroundImage.Size / 2;
                titleLabel.Top = backgroundImage.Bottom + 16;
            }
        }
    }
}
