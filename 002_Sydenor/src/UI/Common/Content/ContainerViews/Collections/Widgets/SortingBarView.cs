/*
 * Draws a bar above a collection with the result count on the left and a sort dropdown button on
 * the right. Set stores the current sort settings and updates both texts. Pressing the button
 * pushes a sorting overlay screen that starts from the stored settings. When the overlay applies a
 * choice, SortSet stores it, updates the button text and raises OnSortApply. Set should run before
 * the button is pressed; until then the stored sort is null.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Sort;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Sorting;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.Collections.Widgets {
    public class SortingBarView : UIRect {
        #region  Properties

        private UILabel resultsLabel;
        public SimpleButton SortingButton { get; private set; }

        /// <summary>
        /// Raised only from SortSet, after the button text has been updated; null listeners are
        /// allowed.
        /// </summary>
        public Action<SortSettings> OnSortApply;

        #endregion


        #region Private Fields

        private SortSettings sort;

        #endregion


        #region Public Methods

        public void ShowSortingOptions() {
            // The as-cast gives null if the pushed screen is not a SortingOverlayScreen, and the
            // next line would then throw.
            var sortScreen = ScreenSystem.Screens.Push(new SortingScreenAddress(ScreenType.CollectionSortingScreen)) as SortingOverlayScreen;
            sortScreen.OnSortApply = SortSet;
            sortScreen.SetSort(sort);
        }

        #endregion


        #region UIRect Implementation

        protected override void Initialize() {
            base.Initialize();
            Height = 72;

            // Shows a count of zero until Set supplies the real one.
            this.resultsLabel = LabelFactory.Design3.Create(transform, "resultsLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted,
                I18n.Get("SortingBarViewNumberOfResultsLabel", 0));

            var dropDownIcon = Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-chevron-down");
            SortingButton = ButtonFactory.Design3.Create(transform, "SortingButton", ButtonStyles.SortDropdown, icon: dropDownIcon, onClick: ShowSortingOptions);
            SortingButton.LeftInset = 32;
        }

        public void Set(int resultsCount, SortSettings sort) {
            this.sort = sort;
            // Exactly 1 uses the singular key; 0 and every other count use the numbered key with
            // the count as its argument.
            resultsLabel.Text = resultsCount == 1 ? I18n.Get("SortingBarViewSingleResultLabel") : I18n.Get("SortingBarViewNumberOfResultsLabel", resultsCount);

            UpdateSortText(sort);
        }

        public void UpdateSortText(SortSettings sort) {
            // Default settings show only the SortButton text; otherwise ": " and the key's text
            // are appended. Unlike SortSet, this method does not store the sort.
            this.SortingButton.Text = sort.IsDefault ? I18n.Get("SortButton") : I18n.Get("SortButton") + ": " + SortSettingsOptions.GetSortKeyText(sort.SortKey);
            NeedsLayoutChildren = true;
        }

        private void SortSet(SortSettings sort) {
            this.sort = sort;
            this.SortingButton.Text = sort.IsDefault ? I18n.Get("SortButton") : I18n.Get("SortButton") + ": " + SortSettingsOptions.GetSortKeyText(sort.SortKey);
            NeedsLayoutChildren = true;

            OnSortApply?.Invoke(sort);
        }

        public Node GetNode(UINavigation navigation) {
            return navigation.Add(SortingButton.ButtonComponent, null, true, null, Node.ModePresetAuto);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            resultsLabel.TrimSize();
            // The label is pinned to the left edge and centred in the 72-unit height, and the
            // button is right-aligned on the same centre line.
            resultsLabel.CenterY = Height * 0.5f;
            resultsLabel.Left = 0;

            SortingButton.SetPreferredSize();
            SortingButton.CenterY = resultsLabel.CenterY;
            SortingButton.Right = Width;
        }

        #endregion
    }
}
