/*
 * Header bar above the virtual partners list. It holds a title, a search field with a search icon
 * laid over it, and two sort buttons of which only one is selected at a time. A sort click
 * deselects the other button and reports the chosen field and the clicked button's current
 * direction through OrderAction. A search runs through SearchAction, either from the icon or from
 * Enter in the field. The view only raises these callbacks and never sorts or filters anything
 * itself; with no callbacks assigned, the controls change only their own looks.
 */
using System;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersFilterView : UIView
    {
        private const float Inset = 16f;
        private const float ItemsHeight = 32f;
        private const float SearchIconSize = 24f;
        private const float SearchInputWidth = 200f;

        public UILabel Title { get; private set; }
        public VirtualPartnersFilterButton WattkgSortButton { get; private set; }
        public VirtualPartnersFilterButton TimeSortButton { get; private set; }
        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        /// <summary>
        /// Receives the sort field and direction. It is invoked null-conditionally, so leaving it
        /// unset is silent.
        /// </summary>
        public Action<VirtualPartnerOrderBy, VirtualPartnerOrderDirection> OrderAction { get; set; }
        public Action<string> SearchAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.VirtualPartnersBackgroundGray;
            Title = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            Title.Text = I18n.Dashboard.Get("virtualPartnersAvailableTitle");
            Title.Alignment = TextAnchor.MiddleLeft;

            WattkgSortButton = UIRect.Create<VirtualPartnersFilterButton>(transform);
            WattkgSortButton.name = "WattkgSortButton";
            WattkgSortButton.Text = I18n.Workout.Get("power");
            WattkgSortButton.OnClick.AddListener(WattkgClicked);

            TimeSortButton = UIRect.Create<VirtualPartnersFilterButton>(transform);
            TimeSortButton.name = "TimeSortButton";
            TimeSortButton.Text = I18n.Workout.Get("time");
            TimeSortButton.OnClick.AddListener(TimeClicked);
            // Time is shown as the active sort from the start, without OrderAction being raised.
            TimeSortButton.Select();

            SearchInput = InputFieldFactory.Create(transform, size: InputFieldSize.Small,
                alignment: TextAnchor.MiddleLeft);
            SearchInput.PlaceholderText = I18n.Dashboard.Get("virtualpartnersSearchPlaceholder");
            SearchInput.OnEnterPressed.AddListener(focused =>
            {
                // The search runs only when the event's flag is true.
                if (focused)
                {
                    OnSearch();
                }
            });

            SearchButton = UIRect.Create<UIButton>(transform);
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SearchIconSize, SearchIconSize);
            // A radius of half the 24-unit size makes the button a circle.
            SearchButton.SetCornerRadius(SearchIconSize * 0.5f);
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.Image.Color = Colors.Black;
            SearchButton.OnClick.AddListener(OnSearch);
        }

        private void TimeClicked()
        {
            // Only the other button is deselected. The clicked button selects itself or reverses
            // its direction through its own click listener.
            WattkgSortButton.Deselect();
            OrderAction?.Invoke(VirtualPartnerOrderBy.Time, TimeSortButton.Order);
        }

        private void WattkgClicked()
        {
            TimeSortButton.Deselect();
            OrderAction?.Invoke(VirtualPartnerOrderBy.Wattkg, WattkgSortButton.Order);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title is the width minus 32 and is centred, which leaves 16 units on each side.
            // For example, at width 600 it is 568 wide and starts at x 16.
            Title.Size = new Vector2(Width - ItemsHeight, ItemsHeight);
            Title.CenterX = Width / 2f;
            Title.Top = Inset;

            SearchInput.Size = new Vector2(SearchInputWidth, ItemsHeight);
            SearchInput.Left = Inset;
            // The search field sits 16 units from the left and 16 above the bottom edge. Both sort
            // buttons line up with its vertical centre.
            SearchInput.Bottom = Height - Inset;

            SearchButton.CenterY = SearchInput.CenterY;
            // The icon is placed inside the right end of the input, 4 units in, so it lies over
            // the field.
            SearchButton.Right = SearchInput.Right - 4;

            // TrimSize sets the height to 32 and fits the width to the label, so the positions of
            // both buttons depend on how long the translated text is.
            TimeSortButton.TrimSize(ItemsHeight);
            TimeSortButton.CenterY = SearchInput.CenterY;
            // The buttons follow the search field from left to right with 16-unit gaps. The field
            // spans x 16 to 216, so Time starts at 232.
            TimeSortButton.Left = SearchInput.Right + Inset;

            WattkgSortButton.TrimSize(ItemsHeight);
            WattkgSortButton.CenterY = TimeSortButton.CenterY;
            WattkgSortButton.Left = TimeSortButton.Right + Inset;
        }

        private void OnSearch()
        {
            // The text is passed on unchanged, even when empty.
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
