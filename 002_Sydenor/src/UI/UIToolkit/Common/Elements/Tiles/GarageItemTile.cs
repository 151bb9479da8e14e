/*
 * Shows a garage item: its upper-cased title, its description, a promo image, a price and rank
 * pips for aero and weight. A click opens the avatar preview screen with only this item's id
 * loaded. The constructors find each named child, and the pips are the children of the Aero and
 * Weight containers. Set can run on its own after a data-less construction.
 */
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.NewContent.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UserProfile.AvatarSetup;
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class GarageItemTile : Tile
    {
        readonly Label titleLabel;
        readonly Label subtitleLabel;
        readonly RemoteImage image;
        readonly RemoteImage brand;
        readonly VisualElement price;
        readonly Label priceValue;
        readonly VisualElement parameters;
        readonly VisualElement aero;
        readonly VisualElement weight;

        public GarageItemTile(TileSizeType sizeType, GarageItemViewModel data = null) :
            this(UitkTileAssets.GetGarageItemTile(sizeType).CloneTree(), data)
        {
        }

        public GarageItemTile(VisualElement root, GarageItemViewModel data = null) : base(root)
        {
            titleLabel = root.AssertQ<Label>("TitleLabel");
            subtitleLabel = root.AssertQ<Label>("SubtitleLabel");
            image = root.AssertQ<RemoteImage>("Image");
            brand = root.AssertQ<RemoteImage>("Brand");
            price = root.AssertQ("Price");
            priceValue = price.AssertQ<Label>("Value");
            parameters = root.AssertQ("Parameters");
            aero = parameters.AssertQ("Aero");
            weight = parameters.AssertQ("Weight");

            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(GarageItemViewModel data)
        {
            var item = data.Data;
            // A null title becomes an empty string before upper-casing.
            titleLabel.text = (item.Title ?? string.Empty).ToUpperInvariant();
            subtitleLabel.text = item.Description;
            // The description is shown only when it is non-empty and the item has no physical
            // properties, because those items show the parameters block instead.
            subtitleLabel.SetDisplay(!string.IsNullOrEmpty(item.Description) && !item.HasPhysicalProperties);
            image.Url = item.PromoImageUrl;

            // The price is visible only for items that are not owned and have a non-null price
            // above 0. An owned item or a price of 0 hides it.
            price.SetDisplay(item is { Owned: false, Price: { } priceAmount } && priceAmount > 0);
            // N0 gives the number with group separators and no decimals in the current culture. A
            // null price leaves the text null.
            priceValue.text = item.Price?.ToString("N0");

            parameters.SetDisplay(item.HasPhysicalProperties);

            if (item.HasPhysicalProperties)
            {
                for (int i = 0; i < aero.childCount; ++i)
                {
                    // Pip i is lit when i*10 is less than the rank. For example, a rank of 35
                    // lights pips 0 to 3 (0, 10, 20 and 30) but not pip 4 (40).
                    aero[i].EnableInClassList("on", i * 10 < item.AeroRank);
                }

                for (int i = 0; i < weight.childCount; ++i)
                {
                    weight[i].EnableInClassList("on", i * 10 < item.WeightRank);
                }
            }

            ClickAction = () =>
            {
                // The value returned by Push is cast to AvatarPreviewScreen, and its controller
                // then loads a list holding just this item's id.
                var avatarPreviewScreen = (AvatarPreviewScreen) Screens.Push(new AvatarPreviewScreenAddress());
                avatarPreviewScreen.Controller.LoadWithPreviewPartIds(new List<string> { item.Id });   
            };
            Root.DeactivateChildrenPicking();
        }
    }
}
