/*
 * Fills a garage part tile from an AvatarPartItem and keeps the item so the favourite marker can
 * be refreshed later. The constructor looks up every element once and fixes the selected tag's
 * text, icon and colour. Set then decides, for each part, which sections show and how faded they
 * are, based on ownership, price, physical properties and colours. Parts the user does not own get
 * a faded icon and a subtle title, and SetSelected switches the selection border separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Tiles
{
    public class PartTile : TileClickScript
    {
        private readonly VisualElement favouriteIcon;
        private readonly VisualElement tags;
        
        private readonly RemoteImage blurredIcon;
        private readonly RemoteImage icon;
        private readonly VisualElement partInfo;
        private readonly Label partTitle;
        private readonly VisualElement buy;
        private readonly Label buyButtonLabel;
        private readonly VisualElement physicalProperties;
        private readonly VisualElement aero;
        private readonly VisualElement weight;
        private readonly VisualElement availableColors;
        private readonly VisualElement borderPlaceholder;

        private const float SmallerBlurAmount = 0.075f;
        /// <summary>
        /// Parts in these categories get a lower relative blur on the blurred icon. The category
        /// match is exact and case-sensitive.
        /// </summary>
        private static readonly string[] SmallerBlurCategories = new[] { "frame", "glasses" };

        public AvatarPartItem Part { get; private set; }

        public PartTile(VisualElement root) : base(root)
        {
            favouriteIcon = tile.AssertQ("FavouriteIcon");
            tags = tile.AssertQ("Tags");
            // The tag reads the same localized SelectedTag text with a check icon on every tile.
            // Set only shows or hides it, for the equipped part.
            var selectedPartTag = tags.AssertQ("Tag");
            selectedPartTag.style.backgroundColor = (StyleColor)Colors.Design3.Background.Inset;
            var selectedPartTagLabel = selectedPartTag.AssertQ<Label>("Label");
            var selectedPartTagIcon = selectedPartTag.AssertQ<VisualElement>("Icon");

            selectedPartTagLabel.text = I18n.Get("SelectedTag");
            selectedPartTagIcon.style.backgroundImage =
                Resources.Load<Texture2D>("Images/Design3/Garage/Icons/icon-check");
            
            var tileIconTemplate = root.AssertQ("TileIconTemplate");
            blurredIcon = tileIconTemplate.AssertQ<RemoteImage>("BlurredIcon");
            icon = tileIconTemplate.AssertQ<RemoteImage>("Icon");
            
            partInfo = root.AssertQ("PartInfo");
            partTitle = partInfo.AssertQ<Label>("Title");
            buy = partInfo.AssertQ("BuyPart");
            buyButtonLabel = buy.AssertQ<Label>("Label");
            physicalProperties = partInfo.AssertQ("PhysicalProperties");
            aero = physicalProperties.AssertQ("Aero");
            // The icon classes are set once here. SetPhysicalProperties later fetches the same
            // Icon elements again to change their opacity.
            aero.AssertQ("Icon").EnableInClassList("aero", true);
            weight = physicalProperties.AssertQ("Weight");
            weight.AssertQ("Icon").EnableInClassList("weight", true);
            availableColors = partInfo.AssertQ("AvailableColors");
            borderPlaceholder = tile.AssertQ("BorderPlaceholder");
        }

        public void Set(Action onClick, AvatarPartItem part, bool equipped)
        {
            Set(onClick);
            Part = part;
            tags.SetDisplay(equipped);
            favouriteIcon.SetDisplay(part.IsFavourite);

            partTitle.text = part.Title.ToUpper();
            partTitle.EnableInClassList("default", part.Owned);
            partTitle.EnableInClassList("subtle", !part.Owned);

            // The buy section needs both a price and a part the user does not own. The price label
            // is still written whenever a price exists.
            buy.SetDisplay(part.Price.HasValue && !part.Owned);
            if (part.Price.HasValue)
            {
                buyButtonLabel.text = part.Price.Value.ToString();
            }
            if (SmallerBlurCategories.Contains(part.Category))
            {
                blurredIcon.RelativeBlurAmount = SmallerBlurAmount;
            }
            // The blurred image gets the promo URL only for owned parts, and null otherwise.
            blurredIcon.Url = part.Owned ? part.PromoImageUrl : null;
            icon.Url = part.PromoImageUrl;
            // Parts the user does not own are dimmed to 40% opacity, the same as their
            // physical-property icons.
            icon.style.opacity = part.Owned ? 1.0f : 0.4f;

            SetPhysicalProperties(part);
            // Parts with physical properties pass forceHide, so their colours never show beside
            // the aero and weight rows.
            SetAvailableColors(part.AvailableColors?.Colors, part.HasPhysicalProperties);

            // noExtras is set when neither section ended up displayed. Both displays are read back
            // after both setters have run.
            partInfo.EnableInClassList("noExtras",
                !(physicalProperties.GetDisplay() || availableColors.GetDisplay()));
        }

        public void SetSelected(bool selected)
        {
            borderPlaceholder.EnableInClassList("selectedPart", selected);
        }

        /// <summary>
        /// This reads Part from the last Set call, so it must run after Set.
        /// </summary>
        public void RefreshIsFavourite()
        {
            favouriteIcon.SetDisplay(Part.IsFavourite);
        }

        private void SetPhysicalProperties(AvatarPartItem part)
        {
            physicalProperties.SetDisplay(part.HasPhysicalProperties);
            if (!part.HasPhysicalProperties)
            {
                return;
            }
            var aeroIcon = aero.AssertQ("Icon");
            var weightIcon = weight.AssertQ("Icon");
            aeroIcon.style.opacity = part.Owned ? 1.0f : 0.4f;
            weightIcon.style.opacity = part.Owned ? 1.0f : 0.4f;
            // Dots are taken in query order, and SetDots fills them starting from the first.
            SetDots(aero.Query(classes: "physicalPropertyDot").ToList(), part.AeroRank);
            SetDots(weight.Query(classes: "physicalPropertyDot").ToList(), part.WeightRank);
        }

        private void SetAvailableColors(List<string> colors, bool forceHide)
        {
            availableColors.Clear();
            // A single colour counts as nothing to show. The container is cleared either way, so
            // old dots from a reused tile go away.
            bool hasColorsToShow = !colors.IsNullOrEmpty() && colors.Count > 1;
            availableColors.SetDisplay(hasColorsToShow && !forceHide);
            if (!hasColorsToShow)
            {
                return;
            }

            foreach (var color in colors)
            {
                availableColors.Add(CreateColorDot(color));
            }
        }

        private static VisualElement CreateColorDot(string color)
        {
            var colorDot = new VisualElement();
            colorDot.AddToClassList("colorDot");
            colorDot.style.backgroundColor = new StyleColor(color.ToUnityColor());
            return colorDot;
        }

        /// <summary>
        /// Rank is on a 0–100 scale, with one dot per 10, rounded. For example, 47 becomes 5 dots
        /// and 44 becomes 4. Every dot is either filled or cleared, so a reused tile shows only
        /// the new rank.
        /// </summary>
        private static void SetDots(List<VisualElement> dots, int rank)
        {
            // Math.Round sends midpoints to the even number. A rank of 45 gives 4.5 and then 4,
            // while 55 gives 5.5 and then 6, so ranks from 0 to 5 fill no dots.
            rank = (int)Math.Round(rank / 10.0);
            for (int i = 0; i < dots.Count; i++)
            {
                dots[i].EnableInClassList("filled", i < rank);
            }
        }
    }
}
