/*
 * Promotional tile built from a size-specific template. The constructor looks up the background
 * image and three labels once, and Set fills them from a PromoTileViewModel; Set can be called
 * again to rebind the same elements.
 */
using PeldaRia.Utils.Threading;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using Sydenor.Backend.Content.Model;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles {
    public class PromoTile : Tile {
        private readonly Label action;
        private readonly RemoteImage backgroundImage;
        private readonly Label description;

        private readonly Label title;

        public PromoTile(TileSizeType sizeType, PromoTileViewModel data = null) : this(UitkTileAssets.GetPromoTile(sizeType).CloneTree(), data) { }

        public PromoTile(VisualElement root, PromoTileViewModel data = null) : base(root) {
            backgroundImage = root.AssertQ<RemoteImage>("BackgroundImage");
            title = root.AssertQ<Label>("TitleLabel");
            description = root.AssertQ<Label>("DescriptionLabel");
            action = root.AssertQ<Label>("ActionLabel");

            if (data != null) {
                Set(data);
            }
        }

        public void Set(PromoTileViewModel data) {
            backgroundImage.Url = data.BackgroundImageUrl;
            title.text = data.Title.ToUpper();
            description.text = data.Description;
            action.text = data.RemoteAction?.ActionTitle?.ToUpper();
            // Shows the action label's parent only when the action has a non-empty title, so a
            // promo without an action title hides that area.
            action.parent.SetDisplay(!string.IsNullOrEmpty(data.RemoteAction?.ActionTitle));
            // A click processes the remote action asynchronously. The lambda captures this data,
            // so a later Set replaces it.
            ClickAction = () => { data.RemoteAction?.Process()?.AsyncCall(); };
            Root.DeactivateChildrenPicking(false);
        }
    }
}
