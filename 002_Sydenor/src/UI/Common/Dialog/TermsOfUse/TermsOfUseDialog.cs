/*
 * Presents the terms of use: a justified message, a line of text followed by a link button, and
 * decline and accept buttons. The three buttons only invoke the public callbacks, which the owner
 * assigns; any callback left null makes its button do nothing. SetAsExpired swaps the message and
 * relabels the decline button as logout.
 */
#nullable enable
using System;
using System.Linq;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using TMPro;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Dialog.TermsOfUse
{
    public class TermsOfUseDialog : Design3Dialog
    {
        public Action? AcceptAction;
        public Action? DeclineAction;
        public Action? VisitLinkAction;

        UILabel termsOfUseRead = null!;
        SimpleButton termsOfUseLink = null!;
        SimpleButton declineButton = null!;
        SimpleButton acceptButton = null!;

        protected override void Initialize()
        {
            base.Initialize();
            SetTitle(I18n.Get("TermsOfUseTitle"));
            SetMessage(I18n.Get("TermsOfUseDescription"));
            messageLabel.HorizontalAlignment = HorizontalAlignmentOptions.Justified;


            termsOfUseRead = LabelFactory.Design3.Create(transform, "termsOfUseRead", LabelStyles.Text24Bold, Consts.Colors.Design3.Text.Muted, I18n.Get("TermsOfUseReadTheNew"));
            termsOfUseLink = ButtonFactory.Design3.Create(transform, "termsOfUseLink", ButtonStyles.TextLinkButton, I18n.Get("TermsOfUseLinkTitle"), action: () => VisitLinkAction?.Invoke());


            declineButton = AddButton(I18n.Get("TermsOfUseDecline"), action: () => DeclineAction?.Invoke(), style: DialogActionStyle.Cancel);
            ButtonFactory.Design3.Style(declineButton, ButtonStyles.Tertiary.XLarge);
            declineButton.name = "declineButton";

            acceptButton = AddButton(I18n.Get("TermsOfUseAccept"), action: () => AcceptAction?.Invoke());
            acceptButton.name = "acceptButton";
        }

        /// <summary>
        /// Uses declineButton, so it must run after Initialize has created it.
        /// </summary>
        public void SetAsExpired()
        {
            SetMessage(I18n.Get("TermsOfUseExpiredDescription"));
            declineButton.Text = I18n.Get("TermsOfUseLogout");
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            Height += termsOfUseRead.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            termsOfUseRead.Top = messageLabel.Bottom + VerticalSpacing;
            termsOfUseRead.Left = 0f;

            termsOfUseLink.CenterY = termsOfUseRead.CenterY;
            termsOfUseLink.Left = termsOfUseRead.Right + 20f;

            // Centres the text and the link as one group. Example: with Width 800, a 300-wide text
            // and a 200-wide link, the text spans 0 to 300 and the link 320 to 520. The offset is
            // (800 - 520) / 2 = 140, so the pair ends up from 140 to 660.
            var offset = (Width - termsOfUseLink.Right) / 2f;
            termsOfUseRead.Left += offset;
            termsOfUseLink.Left += offset;
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);

            // Add Nodes
            var buttonsNodes = Buttons.Select(x => navigation.Add(x.ButtonComponent)).ToList();
            var termsbutton = navigation.Add(termsOfUseLink.ButtonComponent);

            // Fill Topology
            buttonsNodes.ForEach(node => node.Up(termsbutton));
            // Every dialog button goes Up to the link, while the link goes Down only to the last
            // entry of Buttons.
            termsbutton.Down(buttonsNodes.Last());

            // Update topology
            navigation.UpdateTopology();
        }
    }
}
