/*
 * Builds the top-right controls of a route training screen on top of the base training screen.
 * These are a button that toggles between map and video view, three camera-mode buttons (rear,
 * front, panorama) and two spinning sandglass images that show loading. Clicks go to the
 * BaseRouteTrainingScreenController, which reports back through SetActiveVideoControlMode,
 * UpdateChangeViewButtonIcon and the two loading flags. The camera buttons slide in and out rather
 * than jumping. The ShowVideoModeButtons setter starts an animation, Update requests a relayout
 * every frame while it runs, and LayoutVideoModeButtons reads its value, positions the buttons and
 * drops the animation once it has finished.
 */
using ButtonStyle = Sydenor.UI.Common.Factories.ButtonStyle;
using Sydenor.Backend.Translation;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Dialogs;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Sys.RemoteAnalytics;

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreen : BaseTrainingScreen
    {
        private const string MenuButtonIconPath = "Images/Icons/icon-cog";
        private const string VideoButtonIconPath = "Images/Icons/menu-video";
        private const string MapButtonIconPath = "Images/Icons/menu-map";
        private const string VideoModeButtonIconRearPath = "Images/Icons/training-video-rear";
        private const string VideoModeButtonIconFrontPath = "Images/Icons/training-video-front";
        private const string VideoModeButtonIconPanoPath = "Images/Icons/training-video-pano";
        
        private UIImage panoLoadImage;
        private UIImage mapLoadImage;

        /// <summary>
        /// Last mode passed to SetActiveVideoControlMode. It starts at the enum's default value, so
        /// a first call with that value returns early and leaves the colors set in Initialize
        /// untouched.
        /// </summary>
        private VideoControlMode lastVideoControlMode = default;
        /// <summary>
        /// Value of ShowMapLoading seen on the previous Update, used to reset the map sandglass
        /// exactly once when loading stops.
        /// </summary>
        private bool lastShowMapLoading = false;

        /// <summary>
        /// Assigned on the first ShowUpdateRequiredDialog call and never cleared here, so at most
        /// one such dialog is built for this screen.
        /// </summary>
        private Design3Dialog updateRequiredDialog;
        
        protected UIButton changeViewModeButton;

        protected UIButton videoModeRearButton;
        protected UIButton videoModePanoButton;
        protected UIButton videoModeFrontButton;

        protected bool showVideoModeButtons;
        /// <summary>
        /// Setting this starts a slide animation of the camera buttons instead of moving them at
        /// once. An equal value is ignored, so a running animation is not restarted.
        /// </summary>
        public virtual bool ShowVideoModeButtons
        {
            get { return showVideoModeButtons; }
            set
            {
                if (showVideoModeButtons == value)
                {
                    return;
                }

                // Start from the resting position of the old state, or from the current value of
                // an animation still running, so reversing mid-slide continues from where the
                // buttons are now.
                var start = showVideoModeButtons ? 1.0f : 0.0f;

                if(videoModeButtonsAnimStatus != null)
                {
                    start = (float)videoModeButtonsAnimStatus.GetValue();
                }

                // The third argument is the distance left to travel. Showing from 0.3 gives
                // FloatAnimation(0.3, 1, 0.7), and hiding from 0.3 gives FloatAnimation(0.3, 0,
                // 0.3).
                if(value)
                {
                    //show
                    videoModeButtonsAnimStatus = new FloatAnimation(start, 1.0f, 1.0f - start);
                }
                else
                {
                    //hide
                    videoModeButtonsAnimStatus = new FloatAnimation(start, 0.0f, start);
                }
                
                showVideoModeButtons = value;
            }
        }

        /// <summary>
        /// Null while the camera buttons are at rest. While it is set, Update keeps requesting
        /// layout and LayoutVideoModeButtons takes the slide position from it.
        /// </summary>
        private FloatAnimation videoModeButtonsAnimStatus;

        /// <summary>
        /// While true, Update hides the panorama button through its alpha and spins the sandglass
        /// drawn over it.
        /// </summary>
        public bool VideoModePanoLoadingInprogress { get; set; }

        /// <summary>
        /// While true, Update spins the sandglass that is sized to the view-mode button.
        /// </summary>
        public bool ShowMapLoading { get; set; }

        /// <summary>
        /// Null if the controller created by the subclass is not a
        /// BaseRouteTrainingScreenController, because of the as cast.
        /// </summary>
        public BaseRouteTrainingScreenController Controller => controller as BaseRouteTrainingScreenController;

        protected override void Initialize()
        {
            base.Initialize();

            // The view-mode button gets no icon here; UpdateChangeViewButtonIcon sets and sizes it
            // later.
            changeViewModeButton = ButtonFactory
                .CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            changeViewModeButton.name = "changeViewModeButton";
            changeViewModeButton.OnClick.AddListener(() => OnChangeViewModeButtonClick());

            videoModeRearButton = ButtonFactory
                .CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            videoModeRearButton.name = "videoModeRearButton";
            videoModeRearButton.OnClick.AddListener(() => VideoModeRearClicked());
            videoModeRearButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconFrontPath);
            videoModeRearButton.Image.Size = videoModeRearButton.Image.NativeSize * 0.163F;
            videoModeRearButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            videoModeRearButton.GetAnalytics().Init("Training_CameraRear", "RouteTrainingScreen_VideoModeRearButton");
            
            videoModeFrontButton = ButtonFactory
                .CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            videoModeFrontButton.name = "videoModeFrontButton";
            videoModeFrontButton.OnClick.AddListener(() => VideoModeFrontClicked());
            videoModeFrontButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconRearPath);
            videoModeFrontButton.Image.Size = videoModeFrontButton.Image.NativeSize * 0.163F;
            videoModeFrontButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            {
                // ColorBlock is a struct, so it is copied, edited and assigned back. The front
                // button starts highlighted in blue until SetActiveVideoControlMode recolors all
                // three buttons.
                var cb = videoModeFrontButton.ButtonComponent.colors;
                cb.normalColor = Colors.Blue;
                videoModeFrontButton.ButtonComponent.colors = cb;
            }
            videoModeFrontButton.GetAnalytics().Init("Training_CameraFront", "RouteTrainingScreen_VideoModeFrontButton");

            videoModePanoButton = ButtonFactory
                .CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            videoModePanoButton.name = "videoModePanoButton";
            videoModePanoButton.OnClick.AddListener(() => VideoModePanoClicked());
            videoModePanoButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconPanoPath);
            videoModePanoButton.Image.Size = videoModePanoButton.Image.NativeSize * 0.163F;
            videoModePanoButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            videoModePanoButton.GetAnalytics().Init("Training_CameraPanorama", "RouteTrainingScreen_VideoModePanoButton");

            // The panorama sandglass is left active here because Update sets its Active state on
            // every frame.
            panoLoadImage = UIRect.Create<UIImage>(transform);
            panoLoadImage.name = "panoLoadImage";
            panoLoadImage.Sprite = Resources.Load<Sprite>("Images/Icons/sandglass-small");
            panoLoadImage.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            mapLoadImage = UIRect.Create<UIImage>(transform);
            mapLoadImage.name = "mapLoadImage";
            mapLoadImage.Sprite = Resources.Load<Sprite>("Images/Icons/sandglass-small");
            mapLoadImage.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            // The map sandglass starts hidden and is only turned on by Update while ShowMapLoading
            // is true.
            mapLoadImage.Hidden = true;
        }

        /// <summary>
        /// Shows a two-button dialog asking for an app update. Any call while the field is set does
        /// nothing.
        /// </summary>
        public void ShowUpdateRequiredDialog()
        {
            if(updateRequiredDialog != null)
            {
                //already show
                return;
            }

            updateRequiredDialog = UIRect.Create<Design3Dialog>();
            updateRequiredDialog.SetTitle(I18n.General.Get("updateRequiredDialogTitle"));
            // Both buttons hide the dialog first. Later then closes the training through the
            // controller, and Update asks the controller to update the app.
            updateRequiredDialog.AddButton(I18n.General.Get("laterButton"), DialogActionStyle.Cancel, ()=>
            {
                DialogExtension.HideDialog(updateRequiredDialog);
                //close training
                Controller.Close();
            });
            updateRequiredDialog.AddButton(I18n.General.Get("updateButton"), DialogActionStyle.Default, ()=>
            {
                DialogExtension.HideDialog(updateRequiredDialog);
                Controller.UpdateApp();
            });
            DialogExtension.ShowDialog(updateRequiredDialog);
        }

        public virtual void SetChangeViewModeButtonVisible(bool visible)
        {
            this.changeViewModeButton.Active = visible;
        }

        /// <summary>
        /// The icon shows the view the button switches to: the video icon in map mode and the map
        /// icon in video mode. Other modes keep the current icon, but it is still resized to a
        /// quarter of its native size and recentered.
        /// </summary>
        public virtual void UpdateChangeViewButtonIcon(TrainingViewMode viewMode)
        {
            if (viewMode == TrainingViewMode.Map)
            {
                this.changeViewModeButton.Icon = Resources.Load<Sprite>(VideoButtonIconPath);
            }
            else if (viewMode == TrainingViewMode.Video)
            {
                this.changeViewModeButton.Icon = Resources.Load<Sprite>(MapButtonIconPath);
            }
            this.changeViewModeButton.Image.Size = this.changeViewModeButton.Image.NativeSize / 4;
            this.changeViewModeButton.Image.Center = this.changeViewModeButton.Size / 2;
        }

        /// <summary>
        /// Replaces the base menu button with a round black one that has a cog icon at half its
        /// native size.
        /// </summary>
        protected override UIButton CreateMenuButton()
        {
            var button = ButtonFactory
                .CreateBlack(transform, null, Resources.Load<Sprite>(MenuButtonIconPath), 
                    ButtonSize.Plain, ButtonStyle.Round);
            button.name = "menuButton";
            button.Image.Size = button.Image.NativeSize / 2;
            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            this.menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0); //MenuButtonStyle
        }

        /// <summary>
        /// Toggles between video and map through the controller. In any other view mode a click
        /// does nothing.
        /// </summary>
        protected virtual void OnChangeViewModeButtonClick()
        {
            if(Controller.ViewMode == TrainingViewMode.Video)
            {
                Controller.ShowMap();
            }
            else if(Controller.ViewMode == TrainingViewMode.Map)
            {
                Controller.ShowVideo();
            }
        }

        private void VideoModeFrontClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.Front);
        }

        private void VideoModeRearClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.Rear);
        }

        private void VideoModePanoClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.AutoPanorama);
        }

        /// <summary>
        /// Pins the view-mode button 10 from the top at the given right offset and sizes the map
        /// sandglass to 90 percent of the button.
        /// </summary>
        protected void LayoutChangeViewButton(float right)
        {
            this.changeViewModeButton.Top = 10;
            this.changeViewModeButton.Right = right;

            this.mapLoadImage.Size = this.changeViewModeButton.Size * 0.9f;
            this.mapLoadImage.Center = this.changeViewModeButton.Size / 2f;
        }

        /// <summary>
        /// Positions the three camera buttons in a row to the left of rightButtonInMenu and slides
        /// them vertically by the animation value.
        /// </summary>
        protected void LayoutVideoModeButtons(UIButton rightButtonInMenu)
        {
            float anim;

            if (videoModeButtonsAnimStatus != null)
            {
                anim = (float)videoModeButtonsAnimStatus.GetValue();

                // A finished animation's final value is still used on this pass and then dropped,
                // which also stops Update from forcing further layouts.
                if (videoModeButtonsAnimStatus.IsFinished)
                {
                    videoModeButtonsAnimStatus = null;
                }
            }
            else
            {
                if (ShowVideoModeButtons)
                {
                    anim = 1.0f;
                }
                else
                {
                    anim = 0.0f;
                }
            }

            // An anim of 0 places the top edge at minus the button height, just above the screen,
            // and 1 places it 10 below the top. With a height of 60 and an anim of 0.5, the top is
            // -25.
            var buttonTop = Mathf.Lerp(videoModeRearButton.Height * -1f, 10, anim);

            // Each right offset is the screen width minus the neighbour's left edge plus 10,
            // leaving a 10 gap. The order front, pano, rear matters because each line reads the
            // Left set by the line before it.
            videoModeFrontButton.Layout(1, 0, 1, 0, 0, buttonTop, this.Width - rightButtonInMenu.Left + 10, 0);
            videoModePanoButton.Layout(1, 0, 1, 0, 0, buttonTop, this.Width - videoModeFrontButton.Left + 10, 0);
            videoModeRearButton.Layout(1, 0, 1, 0, 0, buttonTop, this.Width - videoModePanoButton.Left + 10, 0);

            // The pano sandglass is sized to 90 percent of the panorama button and given a Z 100
            // above it.
            panoLoadImage.Size = videoModePanoButton.Size * 0.9f;
            panoLoadImage.Center = videoModePanoButton.Size / 2f;
            panoLoadImage.Z = videoModePanoButton.Z + 100;
        }

        protected override void Update()
        {
            base.Update();
            
            // Forces a layout on every frame while the slide runs. This stops once
            // LayoutVideoModeButtons drops the finished animation.
            if(videoModeButtonsAnimStatus != null)
            {
                //Update layout
                this.NeedsLayoutChildren = true;
            }

            if(VideoModePanoLoadingInprogress)
            {
                videoModePanoButton.Alpha = 0.0f;
                // The rotation is scaled by frame time, which gives 180 degrees per second. It is
                // reset to identity as soon as loading stops.
                panoLoadImage.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 180), Space.Self);
                panoLoadImage.Active = true;
            }
            else
            {
                videoModePanoButton.Alpha = 1.0f;
                panoLoadImage.transform.localRotation = Quaternion.identity;
                panoLoadImage.Active = false;
            }

            // Runs on every frame while loading, to keep the spin going, and on the single frame
            // where the flag turns off, so the reset and hide happen once instead of every frame.
            if(lastShowMapLoading != this.ShowMapLoading || this.ShowMapLoading)
            {
                if(ShowMapLoading)
                {
                    mapLoadImage.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 180), Space.Self);
                    mapLoadImage.Active = true;
                }
                else
                {
                    mapLoadImage.transform.localRotation = Quaternion.identity;
                    mapLoadImage.Active = false;
                }
                lastShowMapLoading = this.ShowMapLoading;
            }
        }

        /// <summary>
        /// Highlights the button for the active camera mode in blue and the other two in black.
        /// Repeated calls with the same mode return early.
        /// </summary>
        public void SetActiveVideoControlMode(VideoControlMode activeMode)
        {
            if(lastVideoControlMode == activeMode) return;

            lastVideoControlMode = activeMode;

            // Both color blocks are copied from the rear button's colors, so they differ only in
            // normalColor.
            var defCB = videoModeRearButton.ButtonComponent.colors;
            defCB.normalColor = Colors.Black;
            var selCB = defCB;
            selCB.normalColor = Colors.Blue;

            //Rear
            videoModeRearButton.ButtonComponent.colors = 
                activeMode == VideoControlMode.Rear ? selCB : defCB;

            //Front
            videoModeFrontButton.ButtonComponent.colors = 
                activeMode == VideoControlMode.Front ? selCB : defCB;
            
            //Panorama
            videoModePanoButton.ButtonComponent.colors = 
                activeMode == VideoControlMode.AutoPanorama ? selCB : defCB;

            // UI focus is moved only when the camera buttons are shown, and a mode other than the
            // three buttons' modes selects nothing.
            if(showVideoModeButtons)
            {
                switch (activeMode)
                {
                    case VideoControlMode.AutoPanorama:
                    {
                        videoModePanoButton.ButtonComponent.Select();
                        break;
                    }
                    case VideoControlMode.Front:
                    {
                        videoModeFrontButton.ButtonComponent.Select();
                        break;
                    }
                    case VideoControlMode.Rear:
                    {
                        videoModeRearButton.ButtonComponent.Select();
                        break;
                    }
                    default:
                    break;
                }
            }
        }
    }
}
