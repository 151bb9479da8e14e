/*
 * Drives a loading screen that shows a random background image and message for a content type, a
 * translated "loading" caption, a progress bar with a moving shine, and a close button. Initialize
 * builds the children, Start sets up controller navigation, and every Update frame recomputes the
 * bar value from the stored ProgressInfo and advances the shine. Callers move the bar in one of
 * three ways: SetProgressValue sets it at once and clears any animation, SetProgressValueAnimated
 * moves it linearly over a duration, and SetProgressValueFake approaches the target exponentially.
 * The close button and Escape both raise CloseButtonClicked, so the owner decides what closing
 * does.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;
using LabelFactory = Sydenor.UI.Common.Factories.LabelFactory;
using LabelStyles = Sydenor.UI.Common.Styles.LabelStyles;
using ButtonFactory = Sydenor.UI.Common.Factories.ButtonFactory;
using ButtonStyles = Sydenor.UI.Common.Styles.ButtonStyles;
using Sydenor.UI.Training.Loading.ContentResolver;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Navigation;
using Node = Sydenor.UI.Common.Navigation.Node;
using Sydenor.Backend.Translation;
using Sydenor.Backend.LoadingScreens;

namespace Sydenor.UI.Training.Loading
{
    public class TrainingLoadingScreen : BaseScreen, IHighResScreen
    {
        /// <summary>
        /// Raised by both the close button and Escape through OnCloseButtonClicked; when nothing is
        /// subscribed, closing does nothing here.
        /// </summary>
        public Action CloseButtonClicked { get; set; }

        /// <summary>
        /// SetContentType appends the resolver's id to this prefix to build the Resources path of
        /// the background texture.
        /// </summary>
        private const string ImagePathPrefix = "Images/Backgrounds/TrainingLoading/";

        /// <summary>
        /// Separates the caption from the bar, and the caption from the close button; it also
        /// serves as the message's minimum font size.
        /// </summary>
        private const float Space1 = 24;
        /// <summary>
        /// The gap between the bar and the message, and the gutter taken out when the width is
        /// split into left and right parts.
        /// </summary>
        private const float Space2 = 80;

        #region UI Components

        protected UIRawImage image;
        protected UIButton closeButton;
        protected UIImage infoIcon;
        protected UILabel loadingLabel;
        protected UIProgressBar progressBar;
        protected UIRawImage shineImage;
        protected UILabel messageLabel;

        #endregion

        readonly LoadingScreenContentResolver contentResolver = new LoadingScreenContentResolver();
        /// <summary>
        /// The running animation, or null when the bar holds a fixed value; GetProgressValue reads
        /// it on every frame.
        /// </summary>
        private ProgressInfo progressInfo;
        /// <summary>
        /// Clock time of the last shine update; it stays null until the shine first appears, which
        /// makes that first appearance immediate.
        /// </summary>
        private TimeSpan? shineUpdateTimestamp;
        /// <summary>
        /// Created in Initialize but filled only in Start, through UpdateNavigation.
        /// </summary>
        private UINavigation navigation;
        #region Initialize
        
        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            image = CreateImage(transform, "image");
            closeButton = CreateCloseButton(transform, "closeButton");
            infoIcon = CreateInfoIcon(transform, "infoIcon");
            loadingLabel = CreateLoadingLabel(transform, "loadingLabel");
            progressBar = CreateProgressBar(transform, "progressBar");
            // The shine is a child of the fill view, which masks its children, so the sweep shows
            // only over the filled part of the bar.
            shineImage = CreateShineImage(progressBar.FillView.transform, "shineImage");
            messageLabel = CreateMessageLabel(transform, "messageLabel");
            // Must run before SetContentType asks the resolver for ids.
            contentResolver.Initialize();
            navigation = gameObject.AddComponent<UINavigation>();
        }
        
        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        #endregion

        public void SetContentType(TrainingLoadingScreenContentType contentType)
        {
            // The resolver returns an id and a key: the id names the image under ImagePathPrefix,
            // and the key is looked up in the dashboard translations.
            var (id, key) = contentResolver.GetRandomIdTuple(contentType);
            SetImage(ImagePathPrefix + id);
            SetMessage(I18n.Dashboard.Get(key));
        }

        /// <summary>
        /// Sets progress bar to the specified value without animation.
        /// Stops all animations. Animates progress bar shine.
        /// </summary>
        public void SetProgressValue(float value)
        {
            progressBar.Value = value;
            // Clearing the animation after setting the value stops the next Update from
            // overwriting it with an interpolated value.
            StopProgressAnimation();
        }

        /// <summary>
        /// Animates progress bar from the current value to the specified value within the specified time.
        /// Stops current animation. Animates progress bar shine.
        /// </summary>
        /// <param name="value">Target progress bar value.</param>
        /// <param name="duration">Animation duration in seconds.</param>
        public void SetProgressValueAnimated(float value, float duration)
        {
            // The start value is the bar's current value, so a new call continues from wherever a
            // running animation had reached. Example: bar at 0.2, target 0.8, duration 3; after
            // 1.5 s GetProgressValue returns 0.5, and after 3 s it stays at 0.8.
            progressInfo = new ProgressInfo
            {
                StartTimestamp = Clock.Now,
                StartValue = progressBar.Value,
                TargetValue = value,
                Duration = duration,
                IsFake = false,
            };
        }

        /// <summary>
        /// Animates progress bar from the current value towards the specified value without reaching it but almost reaching it after the specified time.
        /// Stops current animation. Animates progress bar shine.
        /// This method is suitable for tasks where total duration is unknown but expected to be close to the specified duration.
        /// </summary>
        /// <param name="value">Target progress bar value.</param>
        /// <param name="duration">Expected duration of the remaining task in seconds.</param>
        public void SetProgressValueFake(float value, float duration)
        {
            // Same record as the animated variant but flagged as fake, so GetProgressValue uses 1
            // - exp(-2t/duration). At t = duration the bar has covered about 86% of the way, and
            // it never quite reaches the target.
            progressInfo = new ProgressInfo
            {
                StartTimestamp = Clock.Now,
                StartValue = progressBar.Value,
                TargetValue = value,
                Duration = duration,
                IsFake = true,
            };
        }

        public override void OnEscape()
        {
            base.OnEscape();
            // Escape goes through the same path as the close button, so subscribers see a single
            // event.
            OnCloseButtonClicked();
        }

        #region Update

        protected override void Update()
        {
            base.Update();
            // The bar and the shine advance once per frame, using real clock time rather than a
            // frame count.
            UpdateProgressBar();
        }

        #endregion

        #region Layout

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.SetHeightPreserveAspect(Height);
            image.Position = Vector2.zero;

            closeButton.Top = 40;
            closeButton.Right = Width - 40;

            // The right part starts at 65% of the width, and the left part is what remains minus
            // Space2. Example: Width 1920 puts the right start at 1248, leaving 592 on the left;
            // Width 700 would leave only 165, so the left is raised to 450 and the right start
            // becomes 700 - 450 - 50 = 200.
            var rightPartWidth = 0.65f * Width;
            var leftPartWidth = Width - rightPartWidth - Space2;
            if (leftPartWidth < 450)
            {
                // Keep minimum message width on small widths.
                leftPartWidth = 450;
                rightPartWidth = Width - leftPartWidth - 50;
            }

            // Make message fit left part width.
            messageLabel.TrimSize(leftPartWidth);

            // Limit message height because of image overlap.
            messageLabel.Height = Mathf.Min(messageLabel.Height, 450);

            // Uses the trimmed and capped message height, so the vertical centring below accounts
            // for the real message size.
            var contentHeight = GetContentHeight();

            // Centres the caption, bar and message block vertically, but never higher than Space1
            // below the close button. Example: Height 1080 with content 400 gives a top of 340,
            // unless the button's bottom + 24 is lower.
            loadingLabel.Top = Mathf.Max((Height - contentHeight) / 2, closeButton.Bottom + Space1);
            loadingLabel.Left = rightPartWidth;

            progressBar.Top = loadingLabel.Bottom + Space1;
            progressBar.Left = rightPartWidth;

            // The shine spans the bar's height minus one and is centred vertically in its parent,
            // the fill view.
            shineImage.Height = progressBar.Height - 1; // -1 because of rounded corner.
            shineImage.CenterY = progressBar.Height / 2;

            messageLabel.Top = progressBar.Bottom + Space2;
            messageLabel.Left = rightPartWidth;

            infoIcon.Top = messageLabel.Top;
            // The info icon lines up with the message's top and sits 32 units to its left.
            infoIcon.Right = messageLabel.Left - 32;
        }

        #endregion

        #region Others

        private void SetImage(string path)
        {
            image.Texture = Resources.Load<Texture>(path);
            // Requests a fresh LayoutChildren pass, so the image is resized for the new texture's
            // aspect ratio.
            NeedsLayoutChildren = true;
        }

        private void SetMessage(string text)
        {
            messageLabel.Text = text;
            // New text changes the trimmed message height, which changes the vertical centring, so
            // layout is requested again.
            NeedsLayoutChildren = true;
        }
        
        private void UpdateProgressBar()
        {
            // With no animation, the bar keeps its last value, but the shine still updates below.
            if (progressInfo != null)
            {
                progressBar.Value = GetProgressValue();
            }

            UpdateProgressShine();
        }

        private void UpdateNavigation()
        {
            // Rebuilds navigation from scratch; the close button is its only node and also its
            // default selection.
            navigation.Clear();
            navigation.Deselect();
            Node firstNode = navigation.Add(closeButton.ButtonComponent);
            navigation.Default = firstNode;
            navigation.UpdateTopology();
        }
        #region Stop Animations

        private void StopProgressAnimation()
        {
            // With the record cleared, the bar stays at its current value until a new animation
            // starts.
            progressInfo = null;
        }
        
        #endregion

        #region Animations

        /// <summary>
        /// While the shine is hidden and the bar is above zero, it waits until more than one second
        /// has passed since the last shine update, then appears just left of the fill. While
        /// visible, it moves right at 700 units per second of elapsed time and hides once its left
        /// edge passes the bar width. Example: a 400-wide bar and a 40-wide shine give a sweep of
        /// about 440/700 ≈ 0.63 s, then a pause of at least 1 s.
        /// </summary>
        private void UpdateProgressShine()
        {
            if (shineImage.Hidden)
            {
                var progressIsPositive = progressBar.Value > 0;
                if (!progressIsPositive)
                {
                    return;
                }

                // With no timestamp yet, the elapsed time is treated as infinite, so the first
                // sweep starts immediately.
                var timePassedSinceLastUpdate = !shineUpdateTimestamp.HasValue ? double.PositiveInfinity : Clock.SecondsSince(shineUpdateTimestamp.Value);
                var noRecentUpdates = timePassedSinceLastUpdate > 1;
                if (noRecentUpdates)
                {
                    shineImage.Hidden = false;
                    shineImage.Right = 0;
                    shineUpdateTimestamp = Clock.Now;
                }
                
                return;
            }
            
            // With no timestamp, the shine does not move on this frame.
            var timePassedSinceLastFrame = !shineUpdateTimestamp.HasValue ? 0f : (float)Clock.SecondsSince(shineUpdateTimestamp.Value);
            shineImage.Left += 700 * timePassedSinceLastFrame;
            shineUpdateTimestamp = Clock.Now;

            if (shineImage.Left > progressBar.Width)
            {
                shineImage.Hidden = true;
            }
        }

        #endregion

        #endregion

        #region Progress Tool

        private float GetProgressValue()
        {
            if (progressInfo == null)
            {
                return 0;
            }

            var duration = progressInfo.Duration;
            // A zero or negative duration jumps straight to the target and avoids dividing by
            // zero.
            if (duration <= 0)
            {
                return progressInfo.TargetValue;
            }

            var timePassed = (float)Clock.SecondsSince(progressInfo.StartTimestamp);
            // A real animation is linear in time; a fake one follows an exponential curve. Example
            // with duration 10: at t = 5 the linear fraction is 0.5, while the fake one is 1 -
            // e^-1 ≈ 0.63.
            var relativePassed = !progressInfo.IsFake
                ? timePassed / duration
                : 1 - Mathf.Exp(-2 / duration * timePassed);

            // Clamping stops the linear case from overshooting the target once the duration has
            // passed.
            return Mathf.Lerp(progressInfo.StartValue, progressInfo.TargetValue, Mathf.Clamp01(relativePassed));
        }

        private class ProgressInfo
        {
            public TimeSpan StartTimestamp;
            public float StartValue;
            public float TargetValue;
            public float Duration;
            public bool IsFake;
        }

        /// <summary>
        /// Must follow the vertical stacking used in LayoutChildren: caption, Space1, bar, Space2,
        /// message.
        /// </summary>
        private float GetContentHeight()
        {
            return loadingLabel.Height
                   + Space1
                   + progressBar.Height
                   + Space2
                   + messageLabel.Height;
        }

        #endregion

        #region On Event

        private void OnCloseButtonClicked()
        {
            CloseButtonClicked?.Invoke();
        }

        #endregion

        #region Create

        private UIRawImage CreateImage(Transform parent, string name)
        {
            return UIRect.Create<UIRawImage>(parent, name);
        }

        private UIButton CreateCloseButton(Transform parent, string name)
        {
            // The click handler is the same method that Escape reaches.
            return Sydenor.UI.Common.Factories.ButtonFactory.Design3.Create(parent, name, ButtonStyles.Close.LargeDark, null, Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"), onClick: OnCloseButtonClicked);
        }

        private UIImage CreateInfoIcon(Transform parent, string name)
        {
            var component = UIRect.Create<UIImage>(parent, name);
            component.Sprite = Resources.Load<Sprite>("Images/Design3/LoadingScreen/icon-info-outline");
            component.Color = Colors.Design3.Text.Muted;
            component.Size = new Vector2(48, 48);
            return component;
        }

        private UILabel CreateLoadingLabel(Transform parent, string name)
        {
            // Word wrapping is off and the label is trimmed once, so its size fits the single-line
            // translated caption.
            var component = LabelFactory.Design3.Create(parent, name, LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.General.Get("loading"));
            component.Alignment = TextAnchor.MiddleCenter;
            component.EnableWordWrapping = false;
            component.OverflowMode = TMPro.TextOverflowModes.Overflow;
            component.TrimSize();
            return component;
        }

        private UIProgressBar CreateProgressBar(Transform parent, string name)
        {
            var component = UIRect.Create<UIProgressBar>(parent, name);
            component.Size = new Vector2(400, 16);
            component.BackgroundColor = Colors.Design3.Background.Subtle;
            component.FillView.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            // The maximum corner radius makes a pill shape; the bar's children are laid out right
            // away, before the fill view gets its own radius and child masking.
            component.SetCornerRadius(float.MaxValue);
            component.NeedsLayoutChildren = true;
            component.LayoutChildrenIfNeeded();
            component.FillView.SetCornerRadius(float.MaxValue);
            component.FillView.MaskChildren = true;
            return component;
        }

        private UIRawImage CreateShineImage(Transform parent, string name)
        {
            var component = UIRect.Create<UIRawImage>(parent, name);
            var colorTransparent = new Color(1, 1, 1, 0);
            var colorWhite = new Color(1, 1, 1, 0.8f);
            // A 40×1 horizontal gradient, transparent at both ends and 80% white in the middle,
            // stretched over the shine's height.
            component.Texture = Graphics2DUtils.CreateHorizontalLinearGradientTexture(40, 1, new []{colorTransparent, colorWhite, colorTransparent}, new []{ 0, 0.5f, 1 });
            component.Width = 40;
            // Stays hidden until UpdateProgressShine first finds the bar above zero.
            component.Hidden = true;
            return component;
        }

        private UILabel CreateMessageLabel(Transform parent, string name)
        {
            var component = LabelFactory.Design3.Create(parent, name, LabelStyles.Text32ExtraBold, Colors.Design3.Text.Muted);
            component.FontSizeMax = 32;
            // Auto-sizing shrinks the font from 32 down to 24; text that still does not fit is
            // truncated, which works with the 450 height cap in LayoutChildren.
            component.FontSizeMin = Space1;
            component.EnableAutoSizing = true;
            component.Alignment = TextAnchor.UpperLeft;
            component.EnableWordWrapping = true;
            component.OverflowMode = TMPro.TextOverflowModes.Truncate;
            return component;
        }

        #endregion
    }
}
