/*
 * Gender picker built on UIPicker. Item shows the current value, and Set adds one palette cell per
 * GenderViewData, each wired to the base ItemSelected. Cells match the current value by their
 * Gender field, not by instance.
 */
using Sydenor.UI.Common.Picker;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Picker.Gender
{
    public class UIGenderPicker : UIPicker<GenderViewData>
    {
        private UIGenderPickerItem item;
        public override UIPickerItem<GenderViewData> Item
        {
            get
            {
                if (item == null)
                    item = Create<UIGenderPickerItem>(transform);
                return item;
            }
        }

        /// <summary>
        /// Creates a new child under paletteGrid for each entry. ItemCount and the navigation
        /// indices count these children.
        /// </summary>
        public override void Set(GenderViewData currentSelectedItem, params GenderViewData[] allItems)
        {
            base.Set(currentSelectedItem, allItems);
            SetItem(currentSelectedItem);
            foreach (var p in allItems)
            {
                var item = Create<UIGenderPickerItem>(paletteGrid.transform);
                item.SetItem(p);
                item.ItemClickedAction = ItemSelected;
            }
        }

        public override void SetItem(GenderViewData genderData)
        {
            Item.SetItem(genderData);
        }

        protected override int GetSelectedItemIndex()
        {
            for (int i = 0; i < ItemCount; i++)
            {
                // A different instance with the same Gender still matches. If nothing matches, the
                // first cell (index 0) is selected.
                if ((GetPickerItem(i) as UIGenderPickerItem).Data.Gender == (Item as UIGenderPickerItem).Data.Gender)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
