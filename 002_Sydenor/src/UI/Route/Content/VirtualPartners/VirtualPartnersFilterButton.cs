/*
 * A pill-shaped sort button for the virtual partners list. The first click selects it. Each later
 * click while it is selected flips the direction between ascending and descending and swaps the
 * arrow icon to match. Only Deselect clears the selection, so a parent that groups several of
 * these buttons must deselect the others itself.
 */
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersFilterButton : UIButton
    {
        private const int IconSize = 20;
        private const string IconAscending = "Images/Icons/icon-sort-ascending";
        private const string IconDescending = "Images/Icons/icon-sort-descending";

        private static readonly Color SelectedForegroundColor = Colors.Black;
        private static readonly Color SelectedBackgroundColor = Colors.Yellow;
        private static readonly Color DeselectedForegroundColor = Colors.White;
        private static readonly Color DeselectedBackgroundColor = Colors.Clear;

        private Sprite ascendingSprite;
        private Sprite descendingSprite;

        public bool Selected { get; private set; }
        public VirtualPartnerOrderDirection Order { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // Both sprites are loaded once here; SetIcon only switches between them.
            ascendingSprite = Resources.Load<Sprite>(IconAscending);
            descendingSprite = Resources.Load<Sprite>(IconDescending);
        }

        protected override void Initialize()
        {
            base.Initialize();

            Label.Font = Fonts.WorkSansBold;
            Label.FontSize = 16;
            IconPosition = IconPosition.Right;
            Space = 4;
            // Every button starts deselected, and the first icon shows whatever Order holds at
            // this point.
            Deselect();
            SetIcon();
            Image.Size = new Vector2(IconSize, IconSize);
            OnClick.AddListener(ButtonClick);
        }

        public void Deselect()
        {
            Selected = false;
            BackgroundColor = DeselectedBackgroundColor;
            BorderColor = DeselectedForegroundColor;
            BorderWidth = 1f;
            Label.Color = DeselectedForegroundColor;
            Image.Color = DeselectedForegroundColor;
        }

        public void Select()
        {
            Selected = true;
            BackgroundColor = SelectedBackgroundColor;
            // Only the width is cleared. BorderColor keeps the deselected value, which has no
            // effect at width zero.
            BorderWidth = 0f;
            Label.Color = SelectedForegroundColor;
            Image.Color = SelectedForegroundColor;
        }

        private void ButtonClick()
        {
            // A click on an unselected button only selects it and keeps the current direction. A
            // click on a selected button reverses the direction.
            if (Selected)
            {
                ToggleOrder();
                return;
            }

            Select();
        }

        private void ToggleOrder()
        {
            // Setting Order through its public setter does not change the icon. Only this path and
            // Initialize call SetIcon.
            Order = Order == VirtualPartnerOrderDirection.Descending
                ? VirtualPartnerOrderDirection.Ascending
                : VirtualPartnerOrderDirection.Descending;
            SetIcon();
        }

        private void SetIcon()
        {
            Icon = Order == VirtualPartnerOrderDirection.Ascending ? ascendingSprite : descendingSprite;
        }

        public void TrimSize(float height)
        {
            Height = height;
            Label.TrimSize();
            // Width is the trimmed label plus the 20-unit icon plus 24. For example, a label 50
            // wide gives 50 + 20 + 24 = 94.
            Width = Label.Width + IconSize + 24f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // A radius of half the height gives fully rounded ends. At the 32-unit height the
            // filter view uses, the radius is 16.
            SetCornerRadius(Height / 2);
            Label.TrimSize();
        }
    }
}
