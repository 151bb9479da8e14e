/*
 * Shows a device's hardware info as a modal overlay: a dimmed layer the size of the enclosing
 * BaseScreen, holding a rounded panel with the info view above a close button. The owner hands in
 * an HWInfoView through InfoView, which moves it into the panel and asks for a new layout.
 * LayoutChildren then sizes the panel to 70% by 50% of the screen and fits the info view between
 * the top margin and the button. The close button only hides the overlay.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class HwInfoDialog : UIView
    {
        /// <summary>
        /// Pixel gap kept between the panel edges, the info view and the close button.
        /// </summary>
        private const int Margin = 30;
        
        private HWInfoView infoDialog;
        private UIView infoDialogContainer;
        public HWInfoView InfoView
        {
            get => infoDialog;
            // infoDialogContainer is created in Initialize, so this setter works only after
            // Initialize has run.
            set
            {
                infoDialog = value;
                infoDialog.transform.SetParent(infoDialogContainer.transform);
                NeedsLayoutChildren = true;
            }
        }

        public SimpleButton CloseButton { get; private set; }
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black50;

            infoDialogContainer = UIRect.Create<UIView>(transform, "infoDialogContainer");
            infoDialogContainer.SetCornerRadius(16);
            infoDialogContainer.BackgroundColor = Colors.Design3.Background.Subtle;

            CloseButton = ButtonFactory.Design3.Create(infoDialogContainer.transform, "CloseButton", ButtonStyles.Accent.Large,
                Backend.Translation.I18n.Get("DevicesHWInfoCloseButton"),
                null, true, () =>
                {
                    // Hides the whole overlay; the panel and the info view stay attached for the
                    // next time it is shown.
                    Hidden = true;
                });
            
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Size = GetComponentInParent<BaseScreen>().Size;
            Layout();
            
            
            // For example, a 1000 by 800 screen gives a 700 by 400 panel, and the info view is 700
            // - 2 * 30 = 640 wide.
            infoDialogContainer.Size = new Vector2(Width * 0.7f, Height * 0.5f);
            infoDialogContainer.Layout(0.5f, 0.5f, 0.5f, 0.5f);

            CloseButton.CenterX = infoDialogContainer.Width * 0.5f;
            CloseButton.Bottom = infoDialogContainer.Height - Margin;

            if (infoDialog)
            {
                infoDialog.Position = Vector2.one * Margin;
                infoDialog.Width = infoDialogContainer.Width - (Margin * 2);
                // Position puts the view's top at 30, so its height is the close button's top
                // minus 60, which fills the space down to 30 px above the button.
                infoDialog.Height = (CloseButton.Top - Margin) - infoDialog.Top;
                
                infoDialog.SetFontSize(20);
                infoDialog.RaycastTarget = false;
                infoDialog.Hidden = false;
            }
            
        }

    }
}
