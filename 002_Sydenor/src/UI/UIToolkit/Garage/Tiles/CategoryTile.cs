/*
 * Fills a garage category tile with the category name in upper case, the title of the part
 * selected in that category, and that part's promo image shown both blurred and sharp.
 */
using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Tiles
{
    public class CategoryTile : TileClickScript
    {
        public const float TileWidth = 272;

        private readonly RemoteImage blurredIcon;
        private readonly RemoteImage icon;
        private readonly Label categoryTitle;
        private readonly Label categorySubtitle;

        public CategoryTile(VisualElement root) : base(root)
        {
            // Both icons are looked up inside the TileIconTemplate element, while the two labels
            // are found directly under root.
            var tileIconTemplate = root.AssertQ("TileIconTemplate");
            blurredIcon = tileIconTemplate.AssertQ<RemoteImage>("BlurredIcon");
            icon = tileIconTemplate.AssertQ<RemoteImage>("Icon");

            categoryTitle = root.AssertQ<Label>("Title");
            categorySubtitle = root.AssertQ<Label>("SelectedPart");
        }

        /// <summary>
        /// Registers the click handler through the base Set, then points both images at the same
        /// promo image URL.
        /// </summary>
        public void Set(Action onClick, string categoryName, AvatarPartItem selectedPartInCategory)
        {
            Set(onClick);
            blurredIcon.Url = selectedPartInCategory.PromoImageUrl;
            icon.Url = selectedPartInCategory.PromoImageUrl;
            categoryTitle.text = categoryName.ToUpper();
            categorySubtitle.text = selectedPartInCategory.Title;
        }
    }
}
