/*
 * A fixed-size avatar preview panel that borrows the shared rendered rider model view. It lays the
 * model out above a customization button and forwards button clicks through callback properties.
 * Initialize creates the buttons and reparents the shared model view. OnEnable reclaims the model
 * view each time this panel becomes active, and OnDestroy destroys the shared instance only if
 * this panel still parents it. Model setup and colour calls are passed straight to the model view.
 * An optional background image is created on demand and kept as the first sibling, so the model
 * and buttons draw over it.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class AvatarView : UIView
    {
        public const float ReferenceWidth = 544f;
        public const float ReferenceHeight = 696f;
        /// <summary>
        /// Width divided by height of the reference size, 544 / 696 ≈ 0.782.
        /// </summary>
        public const float ReferenceAspectRatio = ReferenceWidth / ReferenceHeight;
        private const string FullScreenIconPath = "Images/Workouts/Icons/icon-fullscreen";
        private const string BackgroundImagePath = "Images/Backgrounds/screen-background-half_res";

        /// <summary>
        /// Points at the shared instance, which other parents can also hold, so this panel does not
        /// own it outright.
        /// </summary>
        private BaseModelView modelView;

        private UIRawImage backgroundImage;

        public Common.Buttons.SimpleButton AvatarCustomizationButton { get; private set; }
        public UIButton FullScreenButton { get; private set; }

        public System.Action AvatarCustomizationButtonClicked { get; set; }
        public System.Action FullScreenButtonClicked { get; set; }

        /// <summary>
        /// When true, the model area always ends at the top of the customization button, even while
        /// that button is inactive.
        /// </summary>
        public bool KeepCustomizationButtonOffset { get; set; } = true;
        /// <summary>
        /// Shrinks the model area on each side and offsets its position by the left and top insets.
        /// </summary>
        public Insets ModelViewInsets { get; set; } = Insets.zero;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            BackgroundColor = Colors.Design3.Background.Canvas;

            // The shared instance is moved under this transform and activated, so whichever view
            // enabled last holds it.
            modelView = RenderedRiderModelView.SharedInstance;
            modelView.Parent = transform;
            modelView.Active = true;

            AvatarCustomizationButton = Common.Factories.ButtonFactory.Design3.Create(
                parent: transform,
                name: "AvatarCustomizationButton",
                style: ButtonStyles.Secondary.Large,
                text: I18n.Other.Get("profileAvatarCustomization"),
                onClick: OnAvatarCustomizationButtonClicked);

            // Sets up the analytics that this button reports.
            AvatarCustomizationButton.GetAnalytics().Init("Avatar_ShowGarage", "AvatarView_AppearanceSettings");

            FullScreenButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(FullScreenIconPath));
            FullScreenButton.name = "FullScreenButton";
            FullScreenButton.OnClick.AddListener(OnFullScreenButtonClicked);
            FullScreenButton.Size = new Vector2(48, 48);
            FullScreenButton.SetCornerRadius(float.MaxValue);
            // The full-screen button starts hidden.
            FullScreenButton.Hidden = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The check skips this while no model view has been assigned yet. Otherwise the model
            // is taken back here on every enable, because another view may have reparented it in
            // the meantime.
            if (modelView != null)
            {
                modelView.Parent = transform;
                modelView.Active = true;
                // The model goes first, then the background goes before it. The background
                // therefore ends up behind the model.
                modelView.SetAsFirstSibling();

                LayoutChildren();
            }

            if (backgroundImage != null)
            {
                backgroundImage.SetAsFirstSibling();
            }
        }

        protected override void OnDestroy()
        {
            // If another view now parents the shared model, it is left alive for that view.
            if (modelView != null && modelView.Parent == transform)
            {
                RenderedRiderModelView.DestroySharedInstanceImmediate();
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Waits for the model view to finish applying the setup and passes the cancellation token
        /// through.
        /// </summary>
        public async Task SetupModel(UserAvatarSetup setup, CancellationToken ct = default)
        {
            await modelView.Setup(setup, ct);
        }

        public async Task SetupModelPart(string category, string gender, string partId, Color color, CancellationToken ct = default)
        {
            await modelView.SetupPart(category, gender, partId, color, ct);
        }

        public void SetModelPartColor(string category, Color color)
        {
            modelView.SetPartColor(category, color);
        }

        public void SetBodyColoredPartsColor(Color color)
        {
            modelView.SetBodyColoredPartsColor(color);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The customization button is centred horizontally with its bottom 40 above the
            // panel's bottom. The full-screen button sits 24 in from the top-right corner.
            AvatarCustomizationButton.CenterX = Width / 2.0f;
            AvatarCustomizationButton.Bottom = Height - 40.0f;

            FullScreenButton.Right = Width - 24f;
            FullScreenButton.Top = 24.0f;

            // Let's avoid changing stretching of rendered rider, as this might cause performance issues.
            // We thus keep a fixed aspect ratio of our avatar preview.

            var modelViewHeight = (AvatarCustomizationButton.Active || KeepCustomizationButtonOffset ? AvatarCustomizationButton.Top : Height)
                                  - ModelViewInsets.topBottom;
            // For example, if the button top is 600 and the top and bottom insets add up to 40,
            // the model height is 560. A negative result is clamped to 0.
            modelViewHeight = Mathf.Max(0f, modelViewHeight);

            var modelViewWidth = Width - ModelViewInsets.leftRight;
            modelViewWidth = Mathf.Max(0f, modelViewWidth);

            // Only a RenderedRiderModelView is resized. Any other BaseModelView is just
            // repositioned.
            var rider = modelView as RenderedRiderModelView;

            rider?.Resize(modelViewWidth, modelViewHeight);
            modelView.Position = new Vector2(ModelViewInsets.left, ModelViewInsets.top);

            if (backgroundImage != null)
            {
                // The background covers the whole panel from its origin.
                backgroundImage.Size = Size;
                backgroundImage.Position = Vector2.zero;
            }
        }

        private void OnAvatarCustomizationButtonClicked()
        {
            AvatarCustomizationButtonClicked?.Invoke();
        }

        private void OnFullScreenButtonClicked()
        {
            FullScreenButtonClicked?.Invoke();
        }

        public void ShowAvatarCustomizationButton(bool show)
        {
            AvatarCustomizationButton.Active = show;
        }

        public void ShowFullScreenButton(bool show)
        {
            FullScreenButton.Active = show;
        }

        /// <summary>
        /// Enables or disables full screen background image on which rider is rendered
        /// </summary>
        public void ShowFullScreenBackground(bool show)
        {
            if (show)
            {
                ShowFullScreenBackground();
            }
            else
            {
                HideFullScreenBackground();
            }
        }

        /// <summary>
        /// Shows a background image on which avatar is rendered. The image already encompasses the whole size of the screen, so we don't need to
        /// scale it to match an aspect ratio
        /// </summary>
        private void ShowFullScreenBackground()
        {
            // Calling this again while a background exists does nothing, so only one image is
            // created.
            if (backgroundImage != null)
            {
                return;
            }

            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            backgroundImage.SetAsFirstSibling();

            // Requests a layout pass, so LayoutChildren sizes the new image to the panel.
            NeedsLayoutChildren = true;
        }

        private void HideFullScreenBackground()
        {
            if (backgroundImage == null)
            {
                return;
            }

            // Clearing the field lets a later show create a fresh image.
            Destroy(backgroundImage.gameObject);
            backgroundImage = null;
        }
    }
}
