using System;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Avatar
{
    /// <summary>
    /// The details panel of the garage's focused part: title, description, equip button (owned parts),
    /// buy button with the price (parts for sale) and favourite toggle, read from the "PartDetails"
    /// element of the template.
    /// </summary>
    public class PartDetails
    {
        private readonly VisualElement root;
        private readonly Label title;
        private readonly Label description;
        private readonly Button equipButton;
        private readonly Button buyButton;
        private readonly Toggle favouriteToggle;
        private readonly VisualElement colorPreview;
        private AvatarPartItem part;

        public Action<AvatarPartItem> EquipPart;
        public Action<AvatarPartItem> BuyPart;
        public Action IsFavouriteChanged;

        public PartDetails(VisualElement root)
        {
            this.root = root;
            title = root.Q<Label>("Title");
            description = root.Q<Label>("Description");
            equipButton = root.Q<Button>("EquipButton");
            buyButton = root.Q<Button>("BuyButton");
            favouriteToggle = root.Q<Toggle>("FavouriteToggle");
            colorPreview = root.Q("ColorPreview");
            if (equipButton != null)
                equipButton.clicked += () => { if (part != null) EquipPart?.Invoke(part); };
            if (buyButton != null)
                buyButton.clicked += () => { if (part != null) BuyPart?.Invoke(part); };
            favouriteToggle?.RegisterValueChangedCallback(e =>
            {
                if (part == null) return;
                part.IsFavourite = e.newValue;
                IsFavouriteChanged?.Invoke();
            });
        }

        /// <summary>
        /// Shows the part; the equip button shows only for an owned part the setup does not wear, the
        /// buy button only for a part for sale that is not owned.
        /// </summary>
        public Task Set(AvatarPartItem part, UserAvatarSetup setup)
        {
            this.part = part;
            if (title != null) title.text = part.Title;
            if (description != null) description.text = part.Description;
            favouriteToggle?.SetValueWithoutNotify(part.IsFavourite);
            var equipped = setup?.Parts?.Exists(p => p.Category == part.Category && p.Id == part.Id) ?? false;
            if (equipButton != null)
                equipButton.style.display = equipped || !part.Owned ? DisplayStyle.None : DisplayStyle.Flex;
            if (buyButton != null)
            {
                buyButton.style.display = part.Price.HasValue && !part.Owned ? DisplayStyle.Flex : DisplayStyle.None;
                buyButton.text = part.Price?.ToString("n0");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A new colour picked for an owned part can be equipped, even on the part the setup wears.
        /// </summary>
        public void ColorChanged(Color color)
        {
            if (colorPreview != null)
                colorPreview.style.backgroundColor = color;
            if (equipButton != null && part is { Owned: true })
                equipButton.style.display = DisplayStyle.Flex;
        }

        public void SetDisplay(bool show) => root.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
