/*
 * Builds a full-screen player around either video controller. It holds a video image, a loading
 * indicator, a play button, a frame slider, a time label, a close button and, after a failure, an
 * error overlay with retry. Set takes a factory for the controller, wires the controller's four
 * callbacks to this screen and opens the URLs. From then on, the slider value is the playback
 * position in frames: the controller moves it through OnVideoPlays, SxVideoPlayerScreenController
 * reads it back through CurrentFrame and FrameCount, and user changes to it go to the controller's
 * Seek. Controls hide after 3 s without pointer, navigation or focus input and come back on the
 * next such input. A UINavigation graph links the buttons and slider and is rebuilt whenever the
 * error overlay appears or goes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.VideoPlayer
{
    public class VideoPlayerScreen : BaseScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Edge margin and gap between the bottom controls in pixels, then the seconds without
        /// input before the controls hide.
        /// </summary>
        private const float Margin = 40f;
        private const float Space = 40f;
        private const float ControlsHideDelay = 3f;

        private UIRawImage videoImage;
        private SimpleButton playButton;
        private UIImageLabel videoPositionLabel;
        private UISlider videoSlider;
        private Sprite playSprite;
        private Sprite pauseSprite;

        private UINavigation navigation;
        private SimpleButton closeButton;

        public float CurrentFrame => videoSlider.Value;
        public float FrameCount => videoSlider.MaxValue;
        /// <summary>
        /// 0 until a controller is set; UpdatePositionLabel then shows zero for both times.
        /// </summary>
        private float FrameRate => controller?.FrameRate ?? 0f;
        /// <summary>
        /// The play button's state stands for every control, since ShowControls switches them
        /// together.
        /// </summary>
        private bool ControlsHidden => !playButton.Active;

        private IVideoPlayerController controller;

        private ErrorScreenOverlayView errorView;
        private LoadingIndicatorView loadingIndicatorView;

        private Vector2 lastMousePosition;
        /// <summary>
        /// Seconds since the last pointer, navigation or focus event; Update adds frame time, and
        /// past 3 s it calls AutoHide.
        /// </summary>
        private float timeFromLastMouseMove;
        /// <summary>
        /// Navigation node that was selected when the controls hid; ResetAutoHide selects it again.
        /// </summary>
        private Node lastNode;
        
        protected override void Awake()
        {
            base.Awake();
            
            navigation = this.AddComponent<UINavigation>();
            navigation.FocusChanged += OnNavigationFocusChange;
        }

        protected override void Initialize()
        {
            base.Initialize();

            Style = ScreenStyle.Plain;
            CloseOnEscape = true;

            videoImage = UIRect.Create<UIRawImage>(transform, "videoImage");
            videoImage.Color = Colors.Black;

            loadingIndicatorView = UIRect.Create<LoadingIndicatorView>(transform, "loadingIndicatorView");
            // Shown until OnVideoReady hides it.
            loadingIndicatorView.Hidden = false;
            
            playSprite = Resources.Load<Sprite>("Images/Design3/VideoPlayer/icon-play");
            pauseSprite = Resources.Load<Sprite>("Images/Design3/VideoPlayer/icon-pause");

            playButton = ButtonFactory.Design3.Create(
                parent: transform,
                name: "playButton",
                style: ButtonStyles.VideoButton,
                icon: playSprite,
                onClick: TogglePlay);
            // A 72x72 button with a corner radius of 36 is a circle.
            playButton.Size = new Vector2(72f, 72f);
            playButton.Image.Size = new Vector2(40f, 40f);
            playButton.SetCornerRadius(36f);            

            videoSlider = UIRect.Create<UISlider>(transform, "videoSlider");
            videoSlider.Background.BackgroundColor = Colors.Design3.Background.Canvas;
            videoSlider.Height = 56f;
            videoSlider.BackgroundThickness = 12f;
            // A radius of half the 12 px track thickness rounds the track ends fully.
            videoSlider.Fill.CornerRadius = videoSlider.Background.CornerRadius = Vector4.one * (videoSlider.BackgroundThickness * 0.5f);
            videoSlider.Fill.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            videoSlider.Handle.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            videoSlider.Handle.Size = new Vector2(56f, 56f);
            videoSlider.Handle.SetCornerRadius(float.MaxValue);
            videoSlider.Direction = UnityEngine.UI.Slider.Direction.LeftToRight;
            // Only user changes reach Seek; OnVideoPlays moves the slider with
            // SetValueWithoutNotify, so playback updates don't seek back.
            videoSlider.OnValueChanged.AddListener(Seek);

            var sliderColors = videoSlider.SliderComponent.colors;
            sliderColors.disabledColor = Colors.White;
            videoSlider.SliderComponent.colors = sliderColors;
            
            var handlerIcon = UIImage.Create<UIImage>(videoSlider.Handle.transform, $"{videoSlider.Handle.name}_icon");
            handlerIcon.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-drag");
            handlerIcon.Color = Colors.Design3.Icon.Active;
            handlerIcon.RectTransform.anchorMin = handlerIcon.RectTransform.anchorMax = Vector2.one * 0.5f;
            handlerIcon.RectTransform.pivot = Vector2.one * 0.5f;
            handlerIcon.RectTransform.sizeDelta = Vector2.one * 32f;

            closeButton = ButtonFactory.Design3.Create(
                parent: transform,
                name: "closeButton",
                style: ButtonStyles.Close.LargeDark,
                icon: Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"),
                onClick: Close);
            
            videoPositionLabel = LabelFactory.Design3
                .CreateImageLabel(transform, "videoPositionLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Default, iconSprite: null);
            // (72 - 34) * 0.5 gives 19 px at top and bottom, with 32 px at the sides.
            videoPositionLabel.Insets = new Insets(32f, (72f - 34f) * 0.5f, 32f, (72f - 34f) * 0.5f);
            videoPositionLabel.BackgroundColor = Colors.Design3.Background.Overlay;
            videoPositionLabel.Label.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            videoPositionLabel.Label.RichText = true;
            
            // The label is sized from its first text, and the navigation graph is built once the
            // controls exist.
            UpdatePositionLabel();
            videoPositionLabel.TrimSize();
            UpdateNavigation();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Subscribed only while enabled, so a disabled screen ignores play and movement input.
            InputController.Instance.Play += TogglePlay;
            InputController.Instance.NavigationTrigger += ResetAutoHide;
            InputController.Instance.PointMove += ResetAutoHide;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            InputController.Instance.Play -= TogglePlay;
            InputController.Instance.NavigationTrigger -= ResetAutoHide;
            InputController.Instance.PointMove -= ResetAutoHide;
        }

        protected override void Update()
        {
            base.Update();

            if (controller == null)
            {
                return;
            }

            if (navigation != null && controller.IsPlaying)
            {
                navigation.RefreshSelectionContainer();
            }

            // Hides the controls once more than 3 s pass without input; AutoHide returns at once
            // if they are already hidden.
            if (timeFromLastMouseMove > ControlsHideDelay)
            {
                AutoHide();
            }
            
            timeFromLastMouseMove += Time.deltaTime;
        }

        private void AutoHide()
        {
            if (ControlsHidden)
            {
                return;
            }

            if (navigation != null)
            {
                // Stores the selection only while navigation was active, and null otherwise, so
                // nothing is reselected later.
                lastNode = navigation.ActiveInternal ? navigation.Selected : null;
            }
            
            ShowControls(false);
        }

        private void ResetAutoHide()
        {
            // Any input restarts the 3 s count, even while the controls are visible.
            timeFromLastMouseMove = 0f;
                    
            if (!ControlsHidden)
            {
                return;
            }

            ShowControls(true);

            if (navigation != null && lastNode)
            {
                navigation.Select(lastNode);
            }
        }

        private void ShowControls(bool show)
        {
            playButton.Active = show;
            videoSlider.Active = show;
            videoPositionLabel.Active = show;
            closeButton.Active = show;

            if (navigation != null)
            {
                navigation.Active = show;
            }
        }

        private void OnNavigationFocusChange()
        {
            // A change of focus counts as input and keeps the controls visible.
            ResetAutoHide();
        }

        public void Set(List<string> videoUrls, Func<IVideoPlayerController> createControllerFunc)
        {
            if (createControllerFunc is null)
            {
                throw new ArgumentNullException(nameof(createControllerFunc));
            }
            
            controller = createControllerFunc.Invoke();
            // Only the Unity controller's video is shown through videoImage.
            if (controller is UnityVideoPlayerScreenController)
            {
                CreateBackgroundImage();
                NeedsLayoutChildren = true;
            }
            
            // Callbacks are attached before OpenVideo, so ready or error events from opening reach
            // this screen.
            controller.VideoReady = OnVideoReady;
            controller.VideoPlays = OnVideoPlays;
            controller.LoadingError = ShowErrorView;
            controller.VideoToggles = OnVideoToggles;

            controller.OpenVideo(videoUrls);
        }

        private void TogglePlay()
        {
            controller.TogglePlay();
        }

        private void Seek(float pos)
        {
            controller.Seek(pos);
            UpdatePositionLabel();
        }

        private void OnVideoReady()
        {
            if (IsDestroyed())
                return;
            
            loadingIndicatorView.Hidden = true;

            if (controller is UnityVideoPlayerScreenController unityVideoPlayer)
            {
                videoImage.Texture = unityVideoPlayer.TargetTexture;
                videoImage.Color = Colors.White;
                NeedsLayoutChildren = true;
            }
            else if(videoImage != null)
            {
                // With the AvrPlayer controller the video image isn't used, so it is destroyed.
                UnityEngine.Object.Destroy(videoImage.gameObject);
            }
            
            // The slider range ends three frames short of the frame count: 300 frames give a
            // maximum of 297.
            videoSlider.MaxValue = controller.FrameCount - 1f - 2f;
            UpdatePositionLabel();
        }

        private void Retry()
        {
            HideErrorView();
            controller.Retry();
        }

        private void OnVideoPlays(float currentFrame)
        {
            if (IsDestroyed())
                return;
            
            // The pause icon is set on every reported frame; both controllers report frames only
            // while playing.
            playButton.Icon = pauseSprite;
            videoSlider.SliderComponent.SetValueWithoutNotify(currentFrame);
            UpdatePositionLabel();
        }

        private void OnVideoToggles(bool isPlaying)
        {
            if (IsDestroyed())
                return;
            
            playButton.Icon = isPlaying ? pauseSprite : playSprite;

            // Pausing brings the controls back and restarts the hide timer.
            if (!isPlaying)
            {
                ResetAutoHide();
            }
        }

        private void ShowErrorView()
        {
            if (IsDestroyed())
                return;

            if (errorView == null)
            {
                // Created on the first failure and reused after that; the close button moves to
                // the last sibling so it draws above the overlay.
                errorView = UIRect.Create<ErrorScreenOverlayView>(transform, "errorView");
                errorView.BackgroundColor = Colors.Design3.Background.Overlay;
                errorView.Retry = Retry;
                closeButton.SetAsLastSibling();
            }
            
            errorView.Active = true;
            NeedsLayoutChildren = true;

            UpdateNavigation();
        }

        private void HideErrorView()
        {
            // Only reached through the overlay's Retry, so errorView already exists here.
            errorView.Active = false;
            UpdateNavigation();
        }

        private void UpdatePositionLabel()
        {
            // Frames become seconds as frame / frame rate, so frame 450 at 30 fps is 15 s; while
            // the frame rate is still 0, both times show 0.
            string currentTime = TimeFormatter.Format(FrameRate > 0f ? CurrentFrame / FrameRate : 0f, TimeFormat.Style1);
            string totalTime = TimeFormatter.Format(FrameRate > 0f ? FrameCount / FrameRate : 0f, TimeFormat.Style1);
            
            // Each run of two digits is wrapped in a TextMeshPro mspace tag, so the digits take a
            // fixed width and the label doesn't shift as the time changes; a lone digit, or the
            // third of three, stays unwrapped.
            videoPositionLabel.Text = Regex.Replace(currentTime + " / " + totalTime, @"(\d{2})", "<mspace=16px>$1</mspace>");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            loadingIndicatorView.Center = Size / 2f;
            
            if (videoImage != null)
            {
                // The image takes the fitted size of the render texture and is centred.
                if (controller is UnityVideoPlayerScreenController unityVideoPlayer)
                {
                    if (unityVideoPlayer.TargetTexture != null)
                    {
                        videoImage.Size = new Vector2(unityVideoPlayer.TargetTexture.width, unityVideoPlayer.TargetTexture.height);
                        videoImage.Center = Size / 2f;
                    }
                }
            }
            
            // Bottom bar: play button at the left margin, label at the right margin, slider
            // filling the gap with 40 px on each side; the slider starts at 40 + 72 + 40 = 152.
            playButton.Left = Margin;

            videoPositionLabel.Height = 72f;
            videoPositionLabel.SetCornerRadius(float.MaxValue);
            videoPositionLabel.Bottom = playButton.Bottom = Height - Margin;
            videoPositionLabel.Right = Width - Margin;
            videoPositionLabel.Label.Width = videoPositionLabel.Width;

            videoSlider.CenterY = playButton.CenterY;
            videoSlider.Left = playButton.Right + Space;
            videoSlider.Width = (videoPositionLabel.Left - Space) - videoSlider.Left;
            
            closeButton.Top = Margin;
            closeButton.Right = Width - Margin;

            if (errorView != null)
            {
                // The overlay covers the whole screen.
                errorView.Position = Vector2.zero;
                errorView.Size = Size;
            }
        }
        
        private void UpdateNavigation()
        {
            if (navigation == null || !navigation.enabled)
            {
                return;
            }
            
            // The graph is rebuilt from scratch; the close button is always in it and takes focus
            // by default.
            navigation.Clear();
            
            var closeNode = navigation.Add(closeButton.ButtonComponent);
            navigation.Default = closeNode;

            if (errorView != null && errorView.Active)
            {
                // With the overlay shown, close and retry link up and down to each other in both
                // directions.
                var errorNode = navigation.Add(errorView.ButtonComponent);
                
                closeNode.Down(errorNode).Up(errorNode);
                errorNode.Up(closeNode).Down(closeNode);
            }
            else
            {
                // Otherwise down from close reaches the slider, play and slider link left and
                // right, and up from either goes to close.
                var playNode = navigation.Add(playButton.ButtonComponent);
                var seekNode = navigation.Add(videoSlider.SliderComponent, "SliderActivable");

                closeNode.Down(seekNode);
                playNode.Up(closeNode).Right(seekNode);
                seekNode.Up(closeNode).Left(playNode);
            }

            navigation.UpdateTopology();
        }
    }
}
