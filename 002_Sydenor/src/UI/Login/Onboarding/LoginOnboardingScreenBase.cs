/*
 * Onboarding screen that pages through slides, with previous and next arrows, one indicator bar
 * per page, a sign-in button that closes the screen, a logo and a language selector. Initialize
 * builds the widgets, wires the language selector to the controller, and then asks the controller
 * to load page data. Each page added through AddPageData gets a matching indicator bar, so bar
 * index equals page index. Paging and every layout pass recolour the bars to mark the current
 * page. Start builds the directional navigation graph between the buttons.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Login.SignUp;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using PeldaRia.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Login.Onboarding
{
    public class LoginOnboardingScreenBase : BaseSignUpScreen, IScaling<DashboardScaling>
    {
        [SerializeField] protected LoginOnboardingController ScreenController;
        [SerializeField] protected global::PeldaRia.UI.Dropdown.UIDropdown LanguageDropdown;

        [SerializeField] protected UIRawImage SydenorLogoImage;
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";

        private UINavigation navigation;

        protected override void Awake()
        {
            base.Awake();
            // Adds the controller component at runtime, replacing any serialized reference.
            this.ScreenController = gameObject.AddComponent<LoginOnboardingController>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        /// <summary>
        /// Holds one bar per page, in AddPageData order. UpdateIndicator indexes this list with
        /// pageView.CurrentPage, so its count must track the page count.
        /// </summary>
        List<UIView> indicatorBars = new List<UIView>();

        private UIPageView pageView;
        private UIButton signInButton;

        public UIButton PrevButton { get; private set; }
        public UIButton NextButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            // Added here but wired in UpdateNavigation from Start, once the buttons exist.
            this.navigation = gameObject.AddComponent<UINavigation>();

            Size = new Vector2(Width, Height);

            pageView = UIRect.Create<UIPageView>(transform);
            pageView.SetCornerRadius(16);
            pageView.BackgroundColor = Colors.DarkGray;
            // Clips the pages and their children to the rounded corners.
            pageView.MaskChildren = true;

            PrevButton = ButtonFactory.Design3.Create(pageView.transform, "PrevButton", ButtonStyles.PageViewButton, null, Resources.Load<Sprite>(prevButtonIcon));
            PrevButton.LeftInset = 16;
            PrevButton.Size = new Vector2(88, 88);
            PrevButton.Image.Size = new Vector2(28, 28);
            PrevButton.SetCornerRadius(PrevButton.Height / 2);
            PrevButton.OnClick.AddListener(PrevPage);

            NextButton = ButtonFactory.Design3.Create(pageView.transform, "NextButton", ButtonStyles.PageViewButton, null, Resources.Load<Sprite>(nextButtonIcon));
            NextButton.LeftInset = 16;
            NextButton.Size = new Vector2(88, 88);
            NextButton.Image.Size = new Vector2(28, 28);
            NextButton.SetCornerRadius(NextButton.Height / 2);
            NextButton.OnClick.AddListener(NextPage);

            signInButton = ButtonFactory.Design3.Create(pageView.transform, "signInButton", ButtonStyles.Accent.XLarge, text: I18n.Get("LoginToSydenorTitleLabel"));

            // Signing in simply closes the onboarding screen.
            signInButton.OnClick.AddListener(Close);

            // logo
            SydenorLogoImage = UIRect.Create<UIRawImage>(transform);
            SydenorLogoImage.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            SydenorLogoImage.Size = new Vector2(238, 34);

            // language dropdown
            LanguageDropdown = DropdownFactory.Create(RectTransform, "LanguageDropdown", ButtonSize.Plain);
            LabelFactory.Design3.Style(LanguageDropdown.Label, LabelStyles.Text24Bold);
            LanguageDropdown.Label.Alignment = TextAnchor.MiddleCenter;
            LanguageDropdown.SetItems(I18n.Instance.SupportedLangLongs);
            // Preselects the entry matching the current language.
            LanguageDropdown.SelectedIndex = I18n.Instance.SupportedLangLongs.IndexOf(I18n.Instance.LangLong);
            LanguageDropdown.OnValueChanged.AddListener(ScreenController.LanguageChanged);

            // Runs last, after pageView, which AddPageData fills, has been created.
            ScreenController.LoadPageData();
        }

        public void AddPageData(LoginOnboardingController.PageData pageData)
        {
            var page = UIRect.Create<LoginOnboardingPage>();
            // Title and Subtitle go through I18n.Get, so page data holds translation keys that are
            // resolved when the page is added.
            page.SetData(pageData.ImagePath, I18n.Get(pageData.Title), I18n.Get(pageData.Subtitle));
            pageView.AddPage(page);

            CreateIndicatorBar();
        }

        public void NextPage()
        {
            pageView.ShowNextPage();
            // Called after the page moves, so the highlight follows the new CurrentPage.
            UpdateIndicator();
        }

        public void PrevPage()
        {
            pageView.ShowPreviousPage();
            UpdateIndicator();
        }

        private const string prevButtonIcon = "Images/Icons/arrow-left";
        private const string nextButtonIcon = "Images/Icons/arrow-right";

        void CreateIndicatorBar()
        {
            var indicatorBar = UIRect.Create<UIView>(pageView.transform);
            indicatorBar.Size = new Vector2(80, 8);
            indicatorBar.SetCornerRadius(indicatorBar.Height / 2);
            // New bars start in the highlight colour. UpdateIndicator later resets all bars to
            // Subtle and re-highlights only the current one.
            indicatorBar.BackgroundColor = Colors.Design3.Background.Inset;
            indicatorBars.Add(indicatorBar);
        }

        void UpdateIndicator()
        {
            foreach (var bar in indicatorBars)
                bar.BackgroundColor = Colors.Design3.Background.Subtle;

            indicatorBars[pageView.CurrentPage].BackgroundColor = Colors.Design3.Background.Inset;
            NeedsLayoutChildren = true;
        }

        protected override void UpdateNavigation()
        {
            // Does nothing when the navigation component is missing or disabled.
            if (this.navigation == null || !this.navigation.enabled)
                return;

            this.navigation.Clear();
            var prevButtonNode = this.navigation.Add(PrevButton.ButtonComponent);
            var nextButtonNode = this.navigation.Add(NextButton.ButtonComponent);
            var signInButtonNode = this.navigation.Add(signInButton.ButtonComponent);
            var languageDropdownNode = this.navigation.Add(LanguageDropdown.ButtonComponent);

            // Both arrows lead up to the language dropdown and down to sign-in. The dropdown and
            // sign-in both lead back to the next arrow.
            prevButtonNode.Right(nextButtonNode).Down(signInButtonNode).Up(languageDropdownNode);

            nextButtonNode.Left(prevButtonNode).Down(signInButtonNode).Up(languageDropdownNode);
            languageDropdownNode.Down(nextButtonNode);
            signInButtonNode.Up(nextButtonNode);

            // Sign-in is the initial focus. UpdateTopology applies the links set above.
            this.navigation.Default = signInButtonNode;
            this.navigation.UpdateTopology();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LanguageDropdown.Size = new Vector2(210, 72);
            LanguageDropdown.Top = 40;
            LanguageDropdown.Right = Width - 40;
            LanguageDropdown.SetCornerRadius(LanguageDropdown.Height / 2);

            SydenorLogoImage.CenterY = LanguageDropdown.CenterY;
            SydenorLogoImage.Left = 40;

            pageView.Size = Size;
            PrevButton.CenterY = pageView.CenterY;
            PrevButton.Left = 40;
            NextButton.CenterY = pageView.CenterY;
            NextButton.Right = Width - 40;

            signInButton.Width = 400;
            signInButton.CenterX = pageView.CenterX;
            signInButton.Bottom = Height - 40;

            // Bars fill a strip 88 per page wide, centred horizontally and 64 above the sign-in
            // button: each 80-wide bar plus 8 spacing. For example, 3 pages on a 1920-wide screen
            // give a 264-wide strip starting at x = (1920 - 264) / 2 = 828.
            HorizontalLayout.LayoutGroup(indicatorBars, new Rect((Width - pageView.PageCount * 88) / 2, signInButton.Top - 64, pageView.PageCount * 88, 8), 8, HorizontalAlignment.Center);

            // Recolours the bars on every layout pass, so the highlight matches the shown page
            // after any relayout.
            UpdateIndicator();
        }
    }
}
