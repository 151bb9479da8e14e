/*
 * Binds a promo container to a tile that has a remote background image, a title, a wrapped
 * description and an optional uppercase action link with an icon. Set fills the children from the
 * container's view model and requests a layout. LayoutChildren stacks the description and link
 * under the title, and LayoutBackground stretches the image over the tile. A click starts the view
 * model's remote action as an async call.
 */
using Sydenor.Backend.Content.Container;
using Sydenor.Backend.Content.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles
{
    public class PromoTileView : AdvancedTileView, ISettableTile<PromoTileContainer>
    {
        private const float Inset = 48f;
        private const float VerticalSpacing = 18f;
        private const float LinkIconSpacing = 8f;

        private UICachedRawImageView background;
        private UILabel description;
        protected UILabel linkText;
        private UIImage linkIcon;

        public new PromoTileContainer Data
        {
            get => base.Data as PromoTileContainer;
            private set => base.Data = value;
        }

        public void Set(PromoTileContainer dataContainer, UnitSystem unitSystem)
        {
            // Data is replaced before the null check. A container without a view model still
            // becomes the tile's Data, while the children keep their earlier content.
            Data = dataContainer;
            var vm = Data?.Data;

            if (vm == null)
            {
                return;
            }

            SetTitle(vm.Title);
            // The closure captures this view model, so a click runs the action from the last Set
            // that got past the null check. A null action makes the click do nothing.
            OnButtonClick = () =>
            {
                var action = vm.RemoteAction;
                action?.Process().AsyncCall();
            };

            description.Text = vm.Description;
            var linkTextRaw = vm.RemoteAction?.ActionTitle;
            // A blank or missing action title gives an empty, inactive link, and the icon is
            // hidden with it. Any other title is shown uppercased, e.g. "Open article" becomes
            // "OPEN ARTICLE".
            linkText.Text = string.IsNullOrWhiteSpace(linkTextRaw) ? string.Empty : linkTextRaw.ToUpperInvariant();
            linkText.Active = !string.IsNullOrWhiteSpace(linkText.Text);
            if (linkIcon != null)
            {
                linkIcon.Active = linkText.Active;
            }

            // A blank URL leaves the background's current Url as it is.
            if (!string.IsNullOrWhiteSpace(vm.BackgroundImageUrl))
            {
                background.Url = vm.BackgroundImageUrl;
            }

            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            background = UIRect.Create<UICachedRawImageView>(transform, nameof(background));
            // Making the background the first sibling draws it behind the title, description and
            // link.
            background.SetAsFirstSibling();

            description = LabelFactory.Design3.Create(transform, nameof(description),
                LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            description.EnableWordWrapping = true;

            linkText = LabelFactory.Design3.Create(transform, nameof(linkText), LabelStyles.Buttons.TextLinkBold,
                Colors.Design3.Link.Rest, string.Empty);
            linkIcon = UIRect.Create<UIImage>(transform, nameof(linkIcon));
            linkIcon.Size = new Vector2(32, 32);
            linkIcon.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-new-window");
            linkIcon.Color = Colors.Design3.Link.Rest;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Without a title label, the description starts at Inset + VerticalSpacing = 66 from
            // the top.
            var titleBottom = titleLabel != null ? titleLabel.Bottom : Inset;
            var relativePosition = titleBottom + VerticalSpacing;
            description.Left = Inset;
            description.Top = relativePosition;
            description.TrimSize(Width - Inset * 2);

            if (linkText != null && linkText.Active)
            {
                linkText.TrimSize();
                // The link sits one VerticalSpacing below the wrapped description. Its icon is
                // centred vertically on the text, 8 units to its right.
                linkText.Top = relativePosition + description.Height + VerticalSpacing;
                linkText.Left = Inset;
                if (linkIcon != null && linkIcon.Active)
                {
                    linkIcon.CenterY = linkText.CenterY;
                    linkIcon.Left = linkText.Right + LinkIconSpacing;
                }
            }
        }

        protected override void LayoutBackground()
        {
            background.Position = Vector2.zero;
            background.Size = Size;
        }
    }
}
