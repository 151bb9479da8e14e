/*
 * Builds a horizontal pair of large accept and reject buttons with icons in Initialize and lays
 * them out side by side. Each button shows a spinner while its async task runs and disables the
 * other button for that time, so from this view only one of the two requests can run at once.
 * LayoutChildren sizes both buttons, makes the view as tall as the taller one and as wide as both
 * buttons plus their gap.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Event.Invitation.Content
{
    public class EventInvitationButtonsView : UIView
    {
        /// <summary>
        /// Icon size passed to both button styles so the two icons match.
        /// </summary>
        private const int IconSize = 48;
        
        public SimpleButton AcceptInvitationButton;
        public SimpleButton RejectInvitationButton;

        private Sprite spriteAccept;
        private Sprite spriteReject;

        protected override void Initialize()
        {
            base.Initialize();

            spriteAccept = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-checkmark");
            spriteReject = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-close");

            AcceptInvitationButton = ButtonFactory
                                     .Design3
                                     .Create(transform,
                                             "AcceptInvitationButton",
                                             ButtonStyles.Accent.XLarge.With(iconSize: IconSize), I18n.Get("EventInvitationDetailButtonsAcceptButton"),
                                             spriteAccept);
            
            // Only the accept button's image is tinted black; the reject button keeps its styled
            // color.
            AcceptInvitationButton.Image.Color = Color.black;
            AcceptInvitationButton.Spinner(true);
            
            // The lambdas read RejectInvitationButton when they fire, not here, so it being
            // unassigned at this point is harmless as long as the events fire after Initialize.
            AcceptInvitationButton.OnAsyncTaskStart += () => RejectInvitationButton.Interactable = false;
            AcceptInvitationButton.OnAsyncTaskFinish += () => RejectInvitationButton.Interactable = true;

            RejectInvitationButton = ButtonFactory
                                     .Design3
                                     .Create(transform,
                                             "RejectInvitationButton",
                                             ButtonStyles.Secondary.XLarge.With(iconSize: IconSize), I18n.Get("EventInvitationDetailButtonsRejectButton"),
                                             spriteReject);
            
            RejectInvitationButton.Spinner(true);
            
            RejectInvitationButton.OnAsyncTaskStart += () => AcceptInvitationButton.Interactable = false;
            RejectInvitationButton.OnAsyncTaskFinish += () => AcceptInvitationButton.Interactable = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            AcceptInvitationButton.SetPreferredSize();
            RejectInvitationButton.SetPreferredSize();

            // Example: buttons 80 and 64 high give a height of 80, and both are centered at 40, so
            // the shorter one sits vertically centered.
            Height = Mathf.Max(AcceptInvitationButton.Height, RejectInvitationButton.Height);
            
            var centerY = Height / 2f;

            AcceptInvitationButton.CenterY = centerY;
            AcceptInvitationButton.Left = 0f;
            
            RejectInvitationButton.CenterY = centerY;
            // Reject starts 24 units right of the accept button's right edge, and the view's width
            // ends at the reject button's right edge; widths 200 and 180 give a width of 404.
            RejectInvitationButton.Left = AcceptInvitationButton.Width + 24f;
            
            Width = RejectInvitationButton.Right; 
        }
    }
}
