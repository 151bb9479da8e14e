/*
 * The bar above the racer list, holding sort-field buttons for name and FTP, direction buttons,
 * and a search field with its button. Each button click is forwarded to OrderTypeAction,
 * OrderAction or SearchAction, which the screen connects to its controller. The same click
 * highlights that button within its pair, so one button per group stays lit. Search runs on each
 * text change, on Enter and on the search button, and always sends the field's current text.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using System;

namespace Sydenor.UI.Event.StartList
{
    public class RacersFilterView : UIView
    {
        public FilterButton NameSortButton { get; private set; }
        public FilterButton FtpSortButton { get; private set; }
        public FilterButton AscendingButton { get; private set; }
        public FilterButton DescendingButton { get; private set; }
        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }
        /// <summary>
        /// These callbacks are null until the owner assigns them. Because they are invoked with ?.,
        /// clicks made before wiring do nothing.
        /// </summary>
        public Action<StartListScreenController.RacersOrderType>? OrderTypeAction { get; set; }
        public Action<StartListScreenController.RacersOrderDirection>? OrderAction { get; set; }
        public Action<string>? SearchAction { get; set; }
        private FilterButton? selectedOrderButton;
        private FilterButton? selectedSortButton;

        private const int SortButtonsSize = 20;

        /// <summary>
        /// This write-only setter gives radio behaviour: it un-highlights the previous button, then
        /// stores and highlights the new one.
        /// </summary>
        private FilterButton SelectedOrderButton
        {
            set
            {
                if (selectedOrderButton != null)
                    selectedOrderButton.SetSelected(false);

                selectedOrderButton = value;
                selectedOrderButton.SetSelected(true);
            }
        }
        private FilterButton SelectedSortButton
        {
            set
            {
                if (selectedSortButton != null)
                    selectedSortButton.SetSelected(false);

                selectedSortButton = value;
                selectedSortButton.SetSelected(true);
            }
        }
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black;

            NameSortButton = global::PeldaRia.UI.UIRect.Create<FilterButton>(this.transform, nameof(NameSortButton));
            NameSortButton.SetLabel(I18n.Dashboard.Get("onlineRaceFilterName"));
            // Each button has two listeners. The first reports the choice to the owner, and the
            // second moves the highlight.
            NameSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(StartListScreenController.RacersOrderType.Name));
            NameSortButton.OnClick.AddListener(() => SelectedSortButton = NameSortButton);
            NameSortButton.Height = SortButtonsSize;

            FtpSortButton = global::PeldaRia.UI.UIRect.Create<FilterButton>(this.transform, nameof(FtpSortButton));
            FtpSortButton.SetLabel(I18n.Training.Get("statisticsFtpTitle"));
            FtpSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(StartListScreenController.RacersOrderType.Ftp));
            FtpSortButton.OnClick.AddListener(() => SelectedSortButton = FtpSortButton);
            FtpSortButton.Height = SortButtonsSize;

            AscendingButton = global::PeldaRia.UI.UIRect.Create<FilterButton>(this.transform, nameof(AscendingButton));
            // The direction buttons are icon-only 20 by 20 squares, and each image is sized to
            // fill its button.
            AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
            AscendingButton.Image.Size = AscendingButton.Size;
            AscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(StartListScreenController.RacersOrderDirection.Ascending));
            AscendingButton.OnClick.AddListener(() => SelectedOrderButton = AscendingButton);

            DescendingButton = global::PeldaRia.UI.UIRect.Create<FilterButton>(this.transform, nameof(DescendingButton));
            DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
            DescendingButton.Image.Size = DescendingButton.Size;
            DescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(StartListScreenController.RacersOrderDirection.Descending));
            DescendingButton.OnClick.AddListener(() => SelectedOrderButton = DescendingButton);

            SearchInput = InputFieldFactory.Create(this.transform, InputFieldSize.Small);
            // Enter starts a search only when the event's bool argument is true.
            SearchInput.OnEnterPressed.AddListener((focused) =>
            {
                if (focused)
                {
                    OnSearch();
                }
            });
            // Searching on every edit filters results as the user types; Enter and the search
            // button repeat the same query.
            SearchInput.OnValueChanged.AddListener(_ =>
            {
                OnSearch();
            });

            SearchButton = global::PeldaRia.UI.UIRect.Create<UIButton>(this.transform, nameof(SearchButton));
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.OnClick.AddListener(OnSearch);

            // The initial highlight is name, ascending. These setters only change highlighting and
            // do not fire OrderTypeAction or OrderAction.
            SelectedSortButton = NameSortButton;
            SelectedOrderButton = AscendingButton;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each sort button takes 17% of the bar's width, so a 447-wide bar gives them about 76
            // each.
            NameSortButton.Width = Width * 0.17f;
            FtpSortButton.Width = Width * 0.17f;

            SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;

            // The buttons are chained from the left. At width 447, name sits at 5 and FTP at 76
            // (name's width). Ascending follows at 152, where FTP ends, and descending at 182
            // after a 10-unit gap.
            NameSortButton.Layout(0, 0.5f, 0, 0.5f, 5);
            FtpSortButton.Layout(0, 0.5f, 0, 0.5f, NameSortButton.Width);
            AscendingButton.Layout(0f, 0.5f, 0f, 0.5f, FtpSortButton.Left + FtpSortButton.Width);
            DescendingButton.Layout(0f, 0.5f, 0f, 0.5f, AscendingButton.Left + AscendingButton.Width + 10);
            // Both direction icons are nudged 2 units from the shared vertical centre.
            AscendingButton.Top += 2;
            DescendingButton.Top += 2;

            // The search field takes half the bar minus 50 and is anchored right with a 10-unit
            // margin. The search button is offset by 17 plus the field's width, which places it
            // just left of the field; at width 447 the field is 173.5 wide and the button offset
            // is 190.5.
            SearchInput.Width = Width / 2 - 50;
            SearchInput.Height = 30;
            SearchInput.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10);
            SearchButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 17 + SearchInput.Width);
        }

        private void OnSearch()
        {
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
