/*
 * Renders a tile whose whole look comes from a CustomTileViewModel: the highlight tint, title
 * text, colour and icon, an optional description with label and icon, and a top icon. Set applies
 * these values in place and makes a click run the model's remote action, if there is one.
 */
using Sydenor.Backend.Content.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class CustomTile : Tile
    {
        private readonly VisualElement backgroundHighlight;
        private readonly Label titleLabel;
        private readonly RemoteImage icon;
        private readonly VisualElement description;
        private readonly Label descriptionLabel;
        private readonly RemoteImage descriptionIcon;
        private readonly RemoteImage topIcon;

        public CustomTile(TileSizeType sizeType, CustomTileViewModel data = null)
            : this(UitkTileAssets.GetCustomTile(sizeType).CloneTree(), data)
        {
        }

        public CustomTile(VisualElement root, CustomTileViewModel data = null) : base(root)
        {
            backgroundHighlight = Root.AssertQ("BackgroundHighlight");
            titleLabel = Root.AssertQ<Label>("TitleLabel");
            icon = Root.AssertQ<RemoteImage>("TitleIcon");

            description = Root.AssertQ("Description");
            descriptionLabel = Root.AssertQ<Label>("Label");
            descriptionIcon = Root.AssertQ<RemoteImage>("Icon");

            topIcon = Root.AssertQ<RemoteImage>("TopIcon");

            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(CustomTileViewModel data)
        {
            backgroundHighlight.style.unityBackgroundImageTintColor = data.BackgroundHighlightColor;

            // The title is upper-cased with the current culture before display.
            titleLabel.text = data.TitleText.ToUpper();
            titleLabel.style.color = data.TitleColor;

            icon.Url = data.TitleIconUrl;

            descriptionLabel.text = data.DescriptionText;
            descriptionLabel.style.color = data.DescriptionColor;
            // The label and icon are each hidden when their text or URL is null or empty.
            descriptionLabel.SetDisplay(!string.IsNullOrEmpty(data.DescriptionText));

            descriptionIcon.Url = data.DescriptionIconUrl;
            descriptionIcon.SetDisplay(!string.IsNullOrEmpty(data.DescriptionIconUrl));

            description.style.backgroundColor = data.DescriptionBackgroundColor;
            // The description box shows when either part is visible, so this line must run after
            // both SetDisplay calls above it.
            description.SetDisplay(descriptionLabel.GetDisplay() || descriptionIcon.GetDisplay());

            topIcon.Url = data.TopIconUrl;

            // With a null RemoteAction the click does nothing. Otherwise Process is started
            // through AsyncCall from inside the synchronous click handler.
            ClickAction = () =>
            {
                var remoteAction = data.RemoteAction;
                remoteAction?.Process().AsyncCall();
            };

            Root.DeactivateChildrenPicking();
        }
    }
}
