/*
 * Full-screen view shown when an account's profile is not set up or when no account exists. It has
 * a title and description on the left, an info panel with a call-to-action button on the right,
 * and a close button at the top right. The UnfinishedAccountScreenController added in Awake
 * supplies the button actions: GoToWeb for the CTA and Logout for close. ShowNoAccount swaps the
 * texts and points the CTA at GoToSignup, then refreshes navigation and layout. On mobile and
 * tvOS, the CTA is hidden and the description uses the platform wording.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using Sydenor.Backend.Translation;
using Resource = UnityEngine.Resources;
using PeldaRia.UI.Util;

namespace Sydenor.UI.Login.SignUp.UnfinishedAccount
{
    public class UnfinishedAccountScreenBase : BaseSignUpScreen, IScaling<LoginScreenScaling>
    {
        /// <summary>
        /// The controller for the unfinished account screen, responsible for navigation logic.
        /// </summary>
        public UnfinishedAccountScreenController Controller { get; private set; }

        /// <summary>
        /// Path to the background image resource.
        /// </summary>
        private const string BackgroundImagePath = "Images/Backgrounds/screen-background-half_res";

        /// <summary>
        /// Path to the Sydenor logo image resource.
        /// </summary>
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";

        /// <summary>
        /// Default width of the info view container.
        /// </summary>
        private const float InfoBoxDefaultWidth = 984f;

        /// <summary>
        /// Navigation component used for input navigation between UI elements.
        /// </summary>
        private UINavigation navigation;

        /// <summary>
        /// Container holding the account info labels and the call to action button.
        /// </summary>
        private UIView infoWrapper;

        /// <summary>
        /// Background image UI.
        /// </summary>
        private UIRawImage backgroundImage;

        /// <summary>
        /// Call to action button.
        /// </summary>
        private SimpleButton ctaButton;

        /// <summary>
        /// Close window button.
        /// </summary>
        private SimpleButton closeButton;

        /// <summary>
        /// Sydenor logo image UI.
        /// </summary>
        private UIRawImage sydenorLogoImage;

        /// <summary>
        /// Title that welcomes the user.
        /// </summary>
        private UILabel titleLabel;
        /// <summary>
        /// Short description text for the user.
        /// </summary>
        private UILabel descriptionLabel;
        /// <summary>
        /// Info message about the situation.
        /// </summary>
        private UILabel accountInfoLabel;
        /// <summary>
        /// Minor description text for the user.
        /// </summary>
        private UILabel accountInfoDescriptionLabel;

        /// <summary>
        /// Initialize hands Controller.GoToWeb and Controller.Logout to the buttons, so the
        /// controller must be added before Initialize runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<UnfinishedAccountScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            // Runs after base.Start, which may already have opened the update dialog.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Until this runs, UpdateNavigation returns early on its null check.
            navigation = AddComponent<UINavigation>();

            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resource.Load<Texture>(BackgroundImagePath);

            sydenorLogoImage = UIRect.Create<UIRawImage>(transform);
            sydenorLogoImage.Texture = Resource.Load<Texture2D>(SydenorLogoPath);
            sydenorLogoImage.Size = new Vector2(238, 34);

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Display72, Colors.Design3.Text.Default, I18n.Get("LoginProfileNotSetTitle"));
            titleLabel.Alignment = TextAnchor.MiddleLeft;

            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text32Bold, Colors.Design3.Text.Muted, I18n.Get("LoginProfileNotSetDesc"));
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;

            infoWrapper = UIRect.Create<UIView>(transform, "infoWrapper");
            infoWrapper.BackgroundColor = Colors.Design3.Background.Canvas;

            accountInfoLabel = LabelFactory.Design3.Create(infoWrapper.transform, "accountInfoLabel", LabelStyles.Text32ExtraBold, Color.white, I18n.Get("LoginFinishSettingYourProfile"));
            accountInfoDescriptionLabel = LabelFactory.Design3.Create(infoWrapper.transform, "accountInfoDescriptionLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            // Mobile and tvOS get wording that matches the CTA being hidden below.
            accountInfoDescriptionLabel.Text = Platform.IsMobile || Platform.IsTvOs ? I18n.Get("LoginYouCanSetupYourProfileMobile") : I18n.Get("LoginYouCanSetupYourProfile");

            // The CTA starts on Controller.GoToWeb; ShowNoAccount later replaces the action with
            // GoToSignup.
            ctaButton = ButtonFactory.Design3.Create(
                infoWrapper.transform,
                "ctaButton",
                ButtonStyles.Accent.XLarge.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText)),
                I18n.Get("LoginProfileNotSetButton"),
                Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-new-window"),
                true,
                Controller.GoToWeb
            );

            ctaButton.Hidden = Platform.IsMobile || Platform.IsTvOs;

            // The close button triggers Logout on the controller.
            closeButton = ButtonFactory.Design3.Create(
            transform,
            name,
            ButtonStyles.Close.LargeDark,
            null,
            Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"),
            true,
            Controller.Logout
        );
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            const float padding = 32f;
            const float sectionGap = 40f;

            var logoMargin = 40f;
            var leftMargin = 108f;

            // The info panel takes half the width, capped at 984: at 1920 wide that is 960, and at
            // 2560 wide it is 984.
            float infoWidth = UnityEngine.Mathf.Min(InfoBoxDefaultWidth,  Width * 0.5f);
            float infoMarginX = 80;
            float infoMarginY = 80;

            backgroundImage.Size = Size;

            sydenorLogoImage.Left = logoMargin;
            sydenorLogoImage.Top = logoMargin;

            // Title label
            titleLabel.TrimSize(Width - infoWidth - leftMargin * 2 - infoMarginX);
            // Both left labels get the width left beside the panel, minus both side margins and
            // one panel margin. At 1920 wide that is 1920 - 960 - 216 - 80 = 664.
            descriptionLabel.TrimSize(Width - infoWidth - leftMargin * 2 - infoMarginX);

            // Title, gap and description are centered vertically as one block; padding is the gap
            // between them.
            var titleDescriptionHeight = titleLabel.Height + descriptionLabel.Height + padding;
            var titleDescriptionTop = (Height - titleDescriptionHeight) / 2;

            titleLabel.Top = titleDescriptionTop;
            titleLabel.Left = leftMargin;
            descriptionLabel.Top = titleLabel.Bottom + padding;
            descriptionLabel.Left = leftMargin;

            // Panel labels get the panel width minus both side margins, which is 960 - 160 = 800
            // at 1920 wide.
            accountInfoLabel.TrimSize(infoWidth - infoMarginX * 2);
            accountInfoDescriptionLabel.TrimSize(infoWidth - infoMarginX * 2);

            // A hidden CTA adds no height, so the panel shrinks to the two labels plus its
            // vertical margins.
            var ctaAreaHeight = ctaButton.Hidden ? 0f : ctaButton.Height + sectionGap;

            var totalInfoWrapperHeight = infoMarginY * 2 + accountInfoLabel.Height + accountInfoDescriptionLabel.Height + ctaAreaHeight;

            infoWrapper.Width = infoWidth;
            // The right edge sits leftMargin from the screen edge; at 1920 wide with a 960 panel,
            // the left edge lands at 852.
            infoWrapper.Right = Width - leftMargin;
            infoWrapper.Height = totalInfoWrapperHeight;
            // Centering comes after Height is set, so it uses the new height.
            infoWrapper.CenterY = Height / 2;

            // These controls are children of infoWrapper, so their positions are measured inside
            // the panel.
            accountInfoLabel.Position = new Vector2(infoMarginX, infoMarginY);
            accountInfoDescriptionLabel.Position = new Vector2(infoMarginX, accountInfoLabel.Bottom + 16f);
            ctaButton.Position = new Vector2(infoMarginX, accountInfoDescriptionLabel.Bottom + sectionGap);

            closeButton.Top = 40f;
            closeButton.Right = Width - 40f;
        }

        public void ShowNoAccount()
        {
            // Visibility is recomputed first because the description text chosen below depends on
            // it.
            ctaButton.Hidden = Platform.IsMobile || Platform.IsTvOs;
            ctaButton.Text = I18n.Get("LoginCreateAccountButton");
            titleLabel.Text = I18n.Get("LoginCreateAccountHello");
            descriptionLabel.Text = I18n.Get("LoginCreateAccountHelloDescription");
            accountInfoLabel.Text = I18n.Get("LoginYouNeedAccount");
            accountInfoDescriptionLabel.Text = ctaButton.Hidden ? I18n.Get("LoginCreateAnAccountMobile") : I18n.Get("LoginCreateAnAccount");
            ctaButton.Action = Controller.GoToSignup;

            // Navigation is rebuilt for the new CTA action and visibility, and layout is requested
            // because the text lengths changed.
            UpdateNavigation();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Updates the controller navigation between the call to action and close buttons.
        /// </summary>
        protected override void UpdateNavigation()
        {
            // Skips the rebuild before Initialize adds the component or while the component is
            // disabled.
            if (navigation == null || !navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            Node signUpNode = navigation.Add(ctaButton.ButtonComponent);
            Node closeNode = navigation.Add(closeButton.ButtonComponent);

            signUpNode.Up(closeNode);
            // Close links down to the CTA only while the CTA is visible, and focus starts on close
            // when it is hidden.
            closeNode.Down(ctaButton.Hidden ? null : signUpNode);

            navigation.Default = ctaButton.Hidden ? closeNode : signUpNode;
            navigation.UpdateTopology();
        }
    }
}
