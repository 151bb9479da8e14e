/*
 * Builds the shared frame of the app-update screen: a fixed-width sidebar holding a version label
 * and an uppercased, translated "what's new" title, and a content panel to its right that holds a
 * vertically scrolling area whose inner rect subclasses fill through Content. Initialize creates
 * every element once and removes the inherited top bar. LayoutChildren recomputes all sizes and
 * positions from the screen's Width and Height on each pass. A close button and the Escape key
 * both close the screen.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Update.New {
    public class BaseUpdateScreen : Workout.Common.BaseWorkoutScreen {
        private const string ContentBackgroundOverlayPath = "Images/Backgrounds/update-content-overlay";

        protected Common.Buttons.SimpleButton closeButton;
        protected UIImage sideBarBackground;
        protected UIImage contentBackground;
        protected UILabel versionLabel;
        protected UILabel whatsNewTitle;

        private UIScrollView contentScroll;
        private UIImage contentBackgroundOverlay;

        /// <summary>
        /// Children added here move with the scroll view, which has horizontal scrolling off and
        /// its vertical scrollbar destroyed.
        /// </summary>
        protected UIRect Content => contentScroll.Content;

        protected override void Initialize() {
            base.Initialize();

            Destroy(topBar.gameObject);

            CloseOnEscape = true;

            sideBarBackground = Create<UIImage>(transform);
            sideBarBackground.name = "sideBarBackground";
            sideBarBackground.Color = Colors.Design3.Background.Default;

            contentBackground = Create<UIImage>(transform);
            contentBackground.name = "contentBackground";
            contentBackground.Color = Colors.Design3.Background.Overlay;
            // The overlay and the scroll view are parented to contentBackground, so they follow
            // its position and layout only has to copy its size.
            contentBackgroundOverlay = Create<UIImage>(contentBackground.transform);
            contentBackgroundOverlay.name = "contentBackgroundOverlay";
            contentBackgroundOverlay.Sprite = Resources.Load<Sprite>(ContentBackgroundOverlayPath);
            contentScroll = Create<UIScrollView>(contentBackground.transform, "contentScroll");
            contentScroll.Horizontal = false;
            Destroy(contentScroll.VerticalScrollBar.gameObject);

            // The Action handler closes the screen, and the analytics event names are attached to
            // this button's taps.
            closeButton = ButtonFactory.Design3.Create(transform, "closeButton", ButtonStyles.Close.LargeDark, icon: Resources.Load<Sprite>("Images/Workouts/Icons/icon-close-dialog"));
            closeButton.BackgroundColor = Colors.Design3.Background.Inset;
            closeButton.name = "closeButton";
            closeButton.Action += Close;
            closeButton.GetAnalytics().Init("AppUpdated_ExitScreen", "AppUpdatedScreen_CloseButton");

            versionLabel = Create<UILabel>(sideBarBackground.transform);
            versionLabel.name = "versionLabel";
            LabelFactory.Design3.Style(versionLabel, LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            whatsNewTitle = Create<UILabel>(sideBarBackground.transform);
            whatsNewTitle.name = "whatsNewTitle";
            LabelFactory.Design3.Style(whatsNewTitle, LabelStyles.Display60, Colors.Design3.Text.Default);
            whatsNewTitle.Text = Backend.Translation.I18n.General.Get("whatsNew").ToUpper();
        }
        
        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            float sideBarWidth = 520;
            float maxWidth = 960;
            // Padding is 10% of the height, capped at 96: at 1080 high it is min(96, 108) = 96,
            // and at 720 high it is 72.
            float verticalPadding = Mathf.Min(96, Height * 0.1f);
            float contentWidth = Mathf.Min(maxWidth, Width - sideBarWidth);
            // The leftover width is split evenly so that sidebar and content are centred together;
            // at 1920 wide the content is min(960, 1400) = 960 and the margin is (1920 - 520 -
            // 960) / 2 = 220.
            float paddingHorizontal = (Width - sideBarWidth - contentWidth) / 2;
            
            sideBarBackground.Size = new Vector2(sideBarWidth, Height - verticalPadding * 2);
            sideBarBackground.Position = new Vector2(paddingHorizontal, verticalPadding);
            
            contentBackground.Size = contentScroll.Size = new Vector2(contentWidth, Height - verticalPadding * 2);
            // The content starts at the sidebar's right edge, 220 + 520 = 740 in the 1920 example,
            // and shares its top.
            contentBackground.Position = new Vector2(sideBarBackground.Right, sideBarBackground.Top);
            contentBackgroundOverlay.Size = contentBackground.Size;
            
            closeButton.Center = new Vector2(contentBackground.Right, contentBackground.Top);
            // The button sits on the content's top-right corner, but its right edge may not pass
            // Width - padding + 36, which keeps it on screen when the content fills the width.
            closeButton.Right = Mathf.Min(closeButton.Right, Width - verticalPadding + 36);
            
            // Each label is trimmed to the text it holds at layout time, so text set before a
            // layout pass is what gets measured.
            versionLabel.TrimSize();
            versionLabel.Top = 40;
            versionLabel.Left = 40;
            
            whatsNewTitle.TrimSize();
            // The title is stacked 40 units below the version label and shares its left edge.
            whatsNewTitle.Top = versionLabel.Bottom + 40;
            whatsNewTitle.Left = versionLabel.Left;
        }
    }
}
