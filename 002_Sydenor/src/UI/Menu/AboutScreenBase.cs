/*
 * Builds and lays out an About screen: a title and logo on top, then two equal rounded panels side
 * by side, with developer info, links, version and optional update controls on the left and
 * support text, a mail link and a help button on the right. A rate-us button sits below, plus a
 * deactivate-account strip on iOS and tvOS. Awake adds the controller and navigation, Initialize
 * creates every view, and LayoutChildren measures both columns to size and place the panels before
 * stacking their contents. Update polls the controller each frame, switches which update widget is
 * visible, and rebuilds navigation when that changes.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using ButtonStyle = Sydenor.UI.Common.Factories.ButtonStyle;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
  /// <summary>
  /// Subclasses must supply the title view and may override the size values and the layout, link
  /// and navigation hooks marked virtual.
  /// </summary>
  public abstract class AboutScreenBase : BaseScreen
  {
    private const string RateUsPath = "Images/Design3/MainScreen/ContentMenu/icon-sydenor";

    private const string SupportMail = "support@helpdesk.example";

    private const string SydenorLogoPath = "Images/sydenorLogoSmall";

    /// <summary>
    /// Floor for the measured column height in UpdateBackgroundColumnsHeight, so the panels stay at
    /// least this tall plus two spacings, even when their content is short.
    /// </summary>
    private const int MinTopFrameHeight = 406;

    protected UIView mainInfoBackgroundLeft;

    protected UIView mainInfoBackgroundRight;

    protected TitleViewBase title;

    protected UIImage logo;

    private UILabel developedTitleLabel;

    private UILabel companyLabel;

    private UILabel moreInfoTitleLabel;

    protected UILabel moreInfoLinkLabel;

    private UILabel versionTitleLabel;

    private UILabel versionLabel;

    private Button linkButton;

    protected UIButton checkForUpdateButton;

    private UIRect updateCheckInProgress;

    private UIRect waitingIndicatorPlaceholder;

    private UIWaitingIndicatorView waitingIndicator;

    private UILabel updateCheckInProgressLabel;

    private UILabel upToDateLabel;

    private UIRect newVersionAvailable;

    protected UIButton updateButton;

    private UILabel newVersionLabel;

    private UILabel thirdPartyLibrariesLabel;

    protected UILabel thirdPartyLinkLabel;

    private Button thirdPartyButton;

    private UILabel customerCareLabel;

    private UILabel supportInfoDescriptionLabel;

    protected UILabel mailValueLabel;

    protected UIButton getHelpButton;

    protected UIView deactivateAccountBackground;

    protected UILabel deactivateAccountButton;

    /// <summary>
    /// Vector2.zero means the scale has not been captured yet. LayoutRateUs records the button's
    /// scale once, and AnimateRateUs pulses relative to that value.
    /// </summary>
    private Vector2 originRateUsScale = Vector2.zero;

    protected AboutScreenController controller;

    protected UINavigation navigation;

    protected int spacing;

    protected int halfSpacing;

    protected int viewTitleSize;

    protected int regularSize;

    protected int largeSize;

    protected int sp8;

    protected int sp16;

    protected int sp22;

    protected int sp24;

    protected int sp32;

    protected int sp40;

    protected int sp112;

    protected int TopFramesWidth;

    /// <summary>
    /// Starts at 406 from SetupSizes but is recomputed on every layout pass from the measured
    /// columns, so read it only after UpdateBackgroundColumnsHeight has run.
    /// </summary>
    protected int TopFramesHeight;

    protected int BottomFrameHeight;

    /// <summary>
    /// Widest a label may be after TrimSize; derived from TopFramesWidth in SetupSizes.
    /// </summary>
    protected float contentWidth;

    protected UIButton rateUsButton;

    protected abstract TitleViewBase CreateTitleView();

    /// <summary>
    /// Set from outside; while true, Update runs the rate-us pulse and spin every frame.
    /// </summary>
    public bool IsRateUsButtonAnimated { get; set; }

    protected virtual int DefaultViewHeight => 390;

    protected override void Awake()
    {
      base.Awake();
      // Must exist before Initialize, because CreateLeftContent reads controller.Version and
      // UpdateSupported and binds button listeners to controller methods.
      controller = AddComponent<AboutScreenController>();
      navigation = AddComponent<UINavigation>();
    }

    protected override void Initialize()
    {
      base.Initialize();
      CreateBackgroundImage();
      CloseOnEscape = true;
      // Must run before any view is created, since font sizes and contentWidth are passed to
      // LabelFactory and TrimSize below.
      SetupSizes();
      title = CreateTitleView();
      title.CloseButtonAction = Close;
      title.SetTitle(I18n.Other.Get("menuAbout"));
      logo = UIRect.Create<UIImage>(base.transform, "logo");
      logo.Size = new Vector2(140f, 20f);
      logo.Sprite = Resources.Load<Sprite>("Images/sydenorLogoSmall");
      CreateLeftContent();
      CreateRightContent();
      // The deactivate strip exists only on iOS and tvOS. Elsewhere both fields stay null and
      // LayoutDeactivateAccountBackground skips them.
      if (Platform.IsIos || Platform.IsTvOs)
      {
        deactivateAccountBackground = CreateBackground("deactivateAccountBackground");
        deactivateAccountButton = LabelFactory.Create(deactivateAccountBackground.transform, regularSize, Fonts.WorkSansBold);
        deactivateAccountButton.name = "deactivateAccountButton";
        deactivateAccountButton.Color = Colors.White50;
        CreateDeactivateAccountLinkLabel();
        // Trimmed again after the overridable link setup, so a subclass that changes the text
        // still gets a fitted label.
        deactivateAccountButton.TrimSize(contentWidth);
      }
      InitializeRateUs();
      // Navigation is built last, because it needs title.CloseButton from CreateTitleView.
      SetupNavigation();
    }

    protected virtual void SetupSizes()
    {
      halfSpacing = 12;
      spacing = 24;
      viewTitleSize = 25;
      regularSize = 16;
      largeSize = 19;
      sp8 = 8;
      sp16 = 16;
      sp22 = 22;
      sp24 = 24;
      sp32 = 32;
      sp40 = 40;
      sp112 = 112;
      TopFramesWidth = 420;
      TopFramesHeight = 406;
      BottomFrameHeight = 56;
      // 420 - 28 = 392 pixels of text width inside each panel.
      contentWidth = TopFramesWidth - 28;
    }

    private void CreateRightContent()
    {
      mainInfoBackgroundRight = CreateBackground("mainInfoBackgroundRight");
      customerCareLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, viewTitleSize, Fonts.WorkSansBlack);
      customerCareLabel.name = "customerCareLabel";
      customerCareLabel.Color = Colors.White;
      customerCareLabel.Text = I18n.Other.Get("aboutCustomerCare");
      customerCareLabel.TrimSize(contentWidth);
      supportInfoDescriptionLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
      supportInfoDescriptionLabel.name = "supportInfoDescriptionLabel";
      supportInfoDescriptionLabel.Color = Colors.White;
      supportInfoDescriptionLabel.Text = I18n.Get("AboutSupportInfoDescription");
      supportInfoDescriptionLabel.TrimSize(contentWidth);
      CreateMailLinkLabel();
      getHelpButton = ButtonFactory.CreateGreen(mainInfoBackgroundRight.transform, I18n.Get("AboutGetHelpButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
      getHelpButton.name = "getHelpButton";
      getHelpButton.OnClick.AddListener(AboutScreenController.OpenKnowledgeBase);
      // On tvOS the help button is hidden. LayoutRight and GetRightColumnHeight check Active, so
      // the right column loses sp24 plus the button height.
      if (Platform.IsTvOs)
      {
        getHelpButton.Active = false;
      }
      mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
    }

    /// <summary>
    /// contentHeight comes from GetRightColumnHeight. The first label is offset so the block is
    /// vertically centered: with TopFramesHeight 454 and content 300, the top is (454 - 300) / 2 =
    /// 77. Each following view sits below the previous Bottom plus a gap.
    /// </summary>
    private void LayoutRight(float contentHeight)
    {
      customerCareLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, (TopFramesHeight - contentHeight) / 2f, 0f, 0f);
      supportInfoDescriptionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, customerCareLabel.Bottom + sp24, 0f, 0f);
      mailValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, supportInfoDescriptionLabel.Bottom + sp8, 0f, 0f);
      if (getHelpButton.Active)
      {
        getHelpButton.Top = mailValueLabel.Bottom + sp24;
        getHelpButton.CenterX = mailValueLabel.CenterX;
      }
    }

    /// <summary>
    /// The update widgets are created only when controller.UpdateSupported. Otherwise those fields
    /// stay null, and LayoutLeft, Update and GetLeftColumnHeight each test UpdateSupported before
    /// touching them.
    /// </summary>
    private void CreateLeftContent()
    {
      mainInfoBackgroundLeft = CreateBackground("mainInfoBackgroundLeft");
      developedTitleLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, viewTitleSize, Fonts.WorkSansBlack);
      developedTitleLabel.name = "developedTitleLabel";
      developedTitleLabel.Color = Colors.White;
      developedTitleLabel.Text = I18n.Other.Get("aboutDevelopedByTitle");
      developedTitleLabel.TrimSize(contentWidth);
      versionTitleLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, viewTitleSize, Fonts.WorkSansBlack);
      versionTitleLabel.name = "versionTitleLabel";
      versionTitleLabel.Color = Colors.White;
      versionTitleLabel.Text = I18n.Other.Get("aboutVersionNumberTitle");
      versionTitleLabel.TrimSize(contentWidth);
      companyLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
      companyLabel.name = "companyLabel";
      companyLabel.Color = Colors.White;
      companyLabel.Text = I18n.Other.Get("aboutCompanyLabel");
      companyLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      companyLabel.TrimSize(contentWidth);
      moreInfoTitleLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
      moreInfoTitleLabel.Color = Colors.White;
      moreInfoTitleLabel.Text = I18n.Other.Get("aboutMoreInfoTitle");
      moreInfoTitleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      moreInfoTitleLabel.TrimSize(contentWidth);
      moreInfoLinkLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
      moreInfoLinkLabel.Color = Colors.White50;
      moreInfoLinkLabel.Text = I18n.Other.Get("aboutMoreInfoLink");
      moreInfoLinkLabel.TrimSize(contentWidth);
      // The text graphic must accept raycasts for the added Button to receive clicks.
      // MouseOverPointer is attached to the same label.
      moreInfoLinkLabel.TextComponent.raycastTarget = true;
      linkButton = moreInfoLinkLabel.AddComponent<Button>();
      linkButton.onClick.AddListener(AboutScreenController.OpenSydenorWeb);
      moreInfoLinkLabel.AddComponent<MouseOverPointer>();
      thirdPartyLibrariesLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
      thirdPartyLibrariesLabel.Color = Colors.White;
      thirdPartyLibrariesLabel.Text = I18n.Other.Get("aboutThirdPartyTitle");
      thirdPartyLibrariesLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      thirdPartyLibrariesLabel.TrimSize(contentWidth);
      thirdPartyLinkLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBold);
      thirdPartyLinkLabel.name = "thirdPartyLinkLabel";
      thirdPartyLinkLabel.Color = Colors.White50;
      CreateThirdPartyLinkLabel();
      versionLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, regularSize, Fonts.WorkSansBlack);
      versionLabel.name = "versionLabel";
      versionLabel.Color = Colors.White;
      versionLabel.Text = controller.Version;
      versionLabel.TrimSize(contentWidth);
      if (controller.UpdateSupported)
      {
        checkForUpdateButton = ButtonFactory.CreateGreen(mainInfoBackgroundLeft.transform, I18n.Other.Get("aboutCheckForUpdateButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        checkForUpdateButton.name = "checkForUpdateButton";
        checkForUpdateButton.OnClick.AddListener(controller.ForceCheckForUpdate);
        updateCheckInProgress = UIRect.Create<UIRect>(mainInfoBackgroundLeft.transform, "updateCheckInProgress");
        // LayoutLeft replaces this provisional size with one fitted to the indicator and label.
        updateCheckInProgress.Size = new Vector2(mainInfoBackgroundLeft.Width, 44f);
        waitingIndicatorPlaceholder = UIRect.Create<UIRect>(updateCheckInProgress.transform, "waitingIndicatorPlaceholder");
        waitingIndicatorPlaceholder.Size = new Vector2(33f, 33f);
        // Created without a parent and attached to the placeholder through SetTarget. Show starts
        // it at once; it is visible only while updateCheckInProgress is active.
        waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
        waitingIndicator.SetTarget(waitingIndicatorPlaceholder);
        waitingIndicator.BackgroundColor = Colors.White0;
        waitingIndicator.Show(null);
        updateCheckInProgressLabel = LabelFactory.Create(updateCheckInProgress.transform, regularSize, Fonts.WorkSansBold);
        updateCheckInProgressLabel.name = "updateCheckInProgressLabel";
        updateCheckInProgressLabel.Text = I18n.Other.Get("aboutCheckForUpdateLabel");
        upToDateLabel = LabelFactory.Create(mainInfoBackgroundLeft.transform, largeSize, Fonts.WorkSansBlack);
        upToDateLabel.name = "upToDateLabel";
        upToDateLabel.Text = I18n.Other.Get("aboutApplicationUpToDateLabel");
        upToDateLabel.Color = Colors.White;
        upToDateLabel.TrimSize(contentWidth);
        // Groups the new-version label and the update button so LayoutLeft can size and center
        // them as one block.
        newVersionAvailable = UIRect.Create<UIRect>(mainInfoBackgroundLeft.transform, null);
        newVersionAvailable.name = "newVersionAvailable";
        newVersionAvailable.Size = new Vector2(mainInfoBackgroundLeft.Width, 44f);
        newVersionLabel = LabelFactory.Create(newVersionAvailable.transform, regularSize, Fonts.WorkSansBold);
        newVersionLabel.name = "newVersionLabel";
        newVersionLabel.Color = Colors.White;
        newVersionLabel.Text = I18n.Other.Get("aboutNewVersionAvailableLabel");
        newVersionLabel.TrimSize();
        updateButton = ButtonFactory.CreateGreen(newVersionAvailable.transform, I18n.General.Get("updateButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        updateButton.name = "updateButton";
        updateButton.SetPreferredWidth();
        updateButton.OnClick.AddListener(controller.OpenUpdateScreenOrStore);
      }
      // Provisional size; UpdateBackgroundColumnsHeight sets the real height on every layout.
      mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
    }

    /// <summary>
    /// Gaps here must match the sum in GetLeftColumnHeight: sp24, sp16, 0, sp16, 0, sp40, sp16. If
    /// they differ, the vertical centering from (TopFramesHeight - contentHeight) / 2 drifts, so
    /// change both together.
    /// </summary>
    private void LayoutLeft(float contentHeight)
    {
      developedTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, (TopFramesHeight - contentHeight) / 2f, 0f, 0f);
      companyLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, developedTitleLabel.Bottom + sp24, 0f, 0f);
      moreInfoTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, companyLabel.Bottom + sp16, 0f, 0f);
      moreInfoLinkLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, moreInfoTitleLabel.Bottom, 0f, 0f);
      thirdPartyLibrariesLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, moreInfoLinkLabel.Bottom + sp16, 0f, 0f);
      thirdPartyLinkLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, thirdPartyLibrariesLabel.Bottom, 0f, 0f);
      versionTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, thirdPartyLinkLabel.Bottom + sp40, 0f, 0f);
      versionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, versionTitleLabel.Bottom + sp16, 0f, 0f);
      // The four update widgets share the space below versionLabel. Update decides which one is
      // active, so only one shows at a time.
      if (controller.UpdateSupported)
      {
        updateCheckInProgressLabel.TrimSize();
        newVersionLabel.TrimSize();
        // Width is the wider of button and label, and height is button + sp8 + label. The label
        // sits at the top and the button below it, both centered.
        newVersionAvailable.Size = new Vector2(Mathf.Max(updateButton.Width, newVersionLabel.Width), (float)updateButton.Height + sp8 + newVersionLabel.Height);
        newVersionLabel.Top = 0f;
        newVersionLabel.CenterX = newVersionAvailable.Width * 0.5f;
        updateButton.Top = newVersionLabel.Bottom;
        updateButton.CenterX = newVersionAvailable.Width * 0.5f;
        // Progress row: the 33-pixel placeholder, an sp8 gap, then the label, 40 high, with the
        // label vertically centered on the indicator.
        updateCheckInProgress.Size = new Vector2(waitingIndicatorPlaceholder.Width + sp8 + updateCheckInProgressLabel.Width, 40f);
        updateCheckInProgressLabel.Left = waitingIndicatorPlaceholder.Right + sp8;
        updateCheckInProgressLabel.CenterY = waitingIndicatorPlaceholder.CenterY;
        checkForUpdateButton.Layout(0.5f, 0f, 0.5f, 0f, 0f, versionLabel.Bottom + sp16, 0f, 0f);
        upToDateLabel.Layout(1f, 0f, 1f, 0f, 0f, versionLabel.Bottom + sp22, 0f, 0f);
        newVersionAvailable.Layout(0.5f, 0f, 0.5f, 0f, 0f, versionLabel.Bottom + sp8, 0f, 0f);
        updateCheckInProgress.Layout(0.5f, 0f, 0.5f, 0f, 0f, versionLabel.Bottom + sp22, 0f, 0f);
      }
    }

    /// <summary>
    /// Virtual so a subclass can change the third-party link. The base shows a fixed link text and
    /// opens the third-party libraries page on click.
    /// </summary>
    protected virtual void CreateThirdPartyLinkLabel()
    {
      thirdPartyLinkLabel.Text = "https://links.example/KB-3rd-party";
      thirdPartyLinkLabel.TrimSize(contentWidth);
      thirdPartyLinkLabel.TextComponent.raycastTarget = true;
      thirdPartyButton = thirdPartyLinkLabel.AddComponent<Button>();
      thirdPartyButton.onClick.AddListener(AboutScreenController.OpenThirdPartyLibraries);
      thirdPartyLinkLabel.AddComponent<MouseOverPointer>();
    }

    protected virtual void CreateDeactivateAccountLinkLabel()
    {
      // deactivateAccountButton exists only on iOS and tvOS, so this hook does nothing elsewhere.
      if (null == deactivateAccountButton)
      {
        return;
      }
      deactivateAccountButton.Text = I18n.Other.Get("aboutDeactivateAccount");
      deactivateAccountButton.TrimSize(contentWidth);
      deactivateAccountButton.TextComponent.raycastTarget = true;
      Button component = deactivateAccountButton.AddComponent<Button>();
      component.onClick.AddListener(controller.OpenDeactivateAccountUrl);
      deactivateAccountButton.AddComponent<MouseOverPointer>();
    }

    /// <summary>
    /// The mail address label is a click target that calls AboutScreenController.OpenSupportMail.
    /// </summary>
    private void CreateMailLinkLabel()
    {
      mailValueLabel = LabelFactory.Create(mainInfoBackgroundRight.transform, regularSize, Fonts.WorkSansBold);
      mailValueLabel.name = "mailValueLabel";
      mailValueLabel.Color = Colors.White40;
      mailValueLabel.Text = "support@helpdesk.example";
      mailValueLabel.TrimSize(contentWidth);
      mailValueLabel.TextComponent.raycastTarget = true;
      mailValueLabel.AddComponent<MouseOverPointer>();
      Button component = mailValueLabel.AddComponent<Button>();
      component.onClick.AddListener(AboutScreenController.OpenSupportMail);
    }

    /// <summary>
    /// Widget visibility follows controller flags each frame. The check button shows when no check
    /// is running and nothing is downloaded, and the progress row shows while checking. Once
    /// downloaded, the up-to-date label or the new-version block shows. Example: a finished check
    /// that found a newer build gives in-progress false, downloaded true and up-to-date false, so
    /// only newVersionAvailable is active.
    /// </summary>
    protected override void Update()
    {
      base.Update();
      if (IsRateUsButtonAnimated)
      {
        AnimateRateUs();
      }
      if (!controller.UpdateSupported)
      {
        return;
      }
      // The previous Active state is kept so navigation is rebuilt only when visibility actually
      // flips, not every frame.
      bool active = checkForUpdateButton.Active;
      checkForUpdateButton.Active = controller.UpdateSupported && !controller.UpdateCheckInProgress && !controller.UpdateDownloaded;
      CheckUpdateNavigation(active, checkForUpdateButton.Active);
      updateCheckInProgress.Active = controller.UpdateCheckInProgress;
      upToDateLabel.Active = controller.IsApplicationUpToDate && controller.UpdateDownloaded;
      active = newVersionAvailable.Active;
      newVersionAvailable.Active = !controller.IsApplicationUpToDate && controller.UpdateDownloaded;
      CheckUpdateNavigation(active, newVersionAvailable.Active);
    }

    /// <summary>
    /// PingPong over 0.7 makes t swing between 0 and 0.7 every 1.4 seconds. Alpha ranges from 0.8
    /// to 0.94 and scale from 1.0 to 1.07 times the captured scale, while the icon spins at 50
    /// degrees per second.
    /// </summary>
    private void AnimateRateUs()
    {
      if (null != rateUsButton)
      {
        float t = Mathf.PingPong(Time.time, 0.7f);
        float alpha = Mathf.Lerp(0.8f, 1f, t);
        rateUsButton.Alpha = alpha;
        float scaleX = Mathf.Lerp(originRateUsScale.x, originRateUsScale.x * 1.1f, t);
        float scaleY = Mathf.Lerp(originRateUsScale.y, originRateUsScale.y * 1.1f, t);
        rateUsButton.Image.transform.Rotate(0f, 0f, -50f * Time.deltaTime);
        rateUsButton.transform.localScale = new Vector3(scaleX, scaleY);
        // Position is reapplied each frame and NeedsLayoutChildren is raised, so the scaled button
        // keeps its place under the right panel.
        rateUsButton.CenterX = ((!Platform.IsIos) ? CenterX : mainInfoBackgroundRight.CenterX);
        rateUsButton.CenterY = mainInfoBackgroundRight.Bottom + 45f;
        NeedsLayoutChildren = true;
      }
    }

    private void CheckUpdateNavigation(bool wasActive, bool isActive)
    {
      if (wasActive != isActive)
      {
        SetupNavigation();
      }
    }

    /// <summary>
    /// A rounded child panel (radius 16) of the screen, with gaName used as the GameObject name.
    /// </summary>
    private UIView CreateBackground(string gaName)
    {
      UIView uIView = UIRect.Create<UIView>(base.transform, gaName);
      uIView.SetCornerRadius(16f);
      uIView.BackgroundColor = Colors.White8;
      return uIView;
    }

    /// <summary>
    /// The order matters. The header comes first because the panels hang below logo.Bottom. Columns
    /// are measured before the panels are sized, and the panels are sized before LayoutLeft and
    /// LayoutRight, which read TopFramesHeight. Rate-us and the deactivate strip come last because
    /// they use the panel bottoms.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      LayoutHeader();
      int leftColumnHeight = GetLeftColumnHeight();
      int rightColumnHeight = GetRightColumnHeight();
      UpdateBackgroundColumnsHeight(leftColumnHeight, rightColumnHeight);
      LayoutBackgroundColumns();
      LayoutLeft(leftColumnHeight);
      LayoutRight(rightColumnHeight);
      LayoutRateUs();
      LayoutDeactivateAccountBackground();
    }

    protected virtual void LayoutHeader()
    {
      title.Size = new Vector2(Width, 32f);
      title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
      logo.Layout(0.5f, 0f, 0.5f, 0f, 0f, sp112, 0f, 0f);
    }

    /// <summary>
    /// Both panels share the taller column height, floored at MinTopFrameHeight, plus spacing top
    /// and bottom. Left 380 and right 250 give max 406, then 406 + 24 + 24 = 454. A 500-high left
    /// column gives 548.
    /// </summary>
    protected virtual void UpdateBackgroundColumnsHeight(int leftHeight, int rightHeight)
    {
      float columnHeight = Mathf.Max(leftHeight, rightHeight, MinTopFrameHeight);
      TopFramesHeight = Mathf.RoundToInt(columnHeight + spacing + spacing);
      mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
      mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
    }

    /// <summary>
    /// The left panel's right edge sits halfSpacing left of the screen center and the right panel's
    /// left edge halfSpacing right of it, leaving a 24-pixel gap. Both start sp40 below the logo.
    /// </summary>
    protected virtual void LayoutBackgroundColumns()
    {
      mainInfoBackgroundLeft.Layout(0.5f, 0f, 1f, 0f, 0f, logo.Bottom + sp40, 0f, 0f);
      mainInfoBackgroundLeft.Right = Width * 0.5f - halfSpacing;
      mainInfoBackgroundRight.Layout(0.5f, 0f, 0f, 0f, 0f, logo.Bottom + sp40, 0f, 0f);
      mainInfoBackgroundRight.Left = Width * 0.5f + halfSpacing;
    }

    /// <summary>
    /// The strip matches the left panel's width and center and sits one spacing below it, with the
    /// label centered in the strip's local space.
    /// </summary>
    protected virtual void LayoutDeactivateAccountBackground()
    {
      if (null != deactivateAccountBackground)
      {
        deactivateAccountBackground.Height = BottomFrameHeight;
        deactivateAccountBackground.Width = mainInfoBackgroundLeft.Width;
        deactivateAccountBackground.Top = mainInfoBackgroundLeft.Bottom + spacing;
        deactivateAccountBackground.CenterX = mainInfoBackgroundLeft.CenterX;
        deactivateAccountButton.Center = deactivateAccountBackground.Size / 2f;
      }
    }

    /// <summary>
    /// Only the title close button is registered and made the default node. This runs from
    /// Initialize and whenever update-widget visibility flips, and is skipped while the navigation
    /// component is disabled.
    /// </summary>
    protected virtual void SetupNavigation()
    {
      if (navigation.enabled)
      {
        navigation.Clear();
        Node node = navigation.Add(title.CloseButton.ButtonComponent, null, true);
        navigation.Default = node;
        navigation.UpdateTopology();
      }
    }

    /// <summary>
    /// Sums the same label heights and gaps used in LayoutLeft, adding the progress row height only
    /// when updates are supported.
    /// </summary>
    private int GetLeftColumnHeight()
    {
      return Mathf.RoundToInt(developedTitleLabel.Height + sp24 + companyLabel.Height + sp16 + moreInfoTitleLabel.Height + moreInfoLinkLabel.Height + sp16 + thirdPartyLibrariesLabel.Height + thirdPartyLinkLabel.Height + sp40 + versionTitleLabel.Height + sp16 + versionLabel.Height + (controller.UpdateSupported ? updateCheckInProgress.Height : 0f));
    }

    /// <summary>
    /// Matches LayoutRight's stacking; the help button and its gap count only while the button is
    /// active.
    /// </summary>
    private int GetRightColumnHeight()
    {
      return Mathf.RoundToInt(customerCareLabel.Height + sp24 + supportInfoDescriptionLabel.Height + sp8 + mailValueLabel.Height + (getHelpButton.Active ? (sp24 + getHelpButton.Height) : 0f));
    }

    /// <summary>
    /// Active only on mobile platforms. The centered pivot makes the Rotate call in AnimateRateUs
    /// spin the icon around its middle.
    /// </summary>
    protected void InitializeRateUs()
    {
      rateUsButton = ButtonFactory.Design3.Create(base.transform, "rateUsButton", ButtonStyles.Accent.Small, I18n.Get("RateUsTitle"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-sydenor"), true, controller.OpenRateUs);
      rateUsButton.Image.RectTransform.pivot = new Vector2(0.5f, 0.5f);
      rateUsButton.Active = Platform.IsMobile;
    }

    protected void LayoutRateUs()
    {
      // Centered under the right panel on iOS, where the left side has the deactivate strip, and
      // under the screen center elsewhere.
      rateUsButton.CenterX = ((!Platform.IsIos) ? CenterX : mainInfoBackgroundRight.CenterX);
      rateUsButton.Top = mainInfoBackgroundRight.Bottom + 20f;
      // The scale is captured on the first layout only, so later passes keep the pulse relative to
      // the original size rather than an animated one.
      if (originRateUsScale == Vector2.zero)
      {
        originRateUsScale = rateUsButton.transform.localScale;
      }
    }
  }
}
