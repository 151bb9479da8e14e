using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Picker;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Color
{
    using Color = UnityEngine.Color;

    public class UIColorPicker : UIPicker<Color>
    {
        private UIColorPickerItem item;
        public override UIPickerItem<Color> Item
        {
            get
            {
                if (item == null)
                    item = Create<UIColorPickerItem>(transform);
                return item;
            }
        }

        /// <summary>
        /// Colours are compared after a round trip through hex RGB, so alpha is dropped and tiny
        /// float differences no longer stop a match; with no match it returns 0.
        /// </summary>
        protected override int GetSelectedItemIndex()
        {
            for (int i = 0; i < ItemCount; i++)
            {
                var pickerItemColor = GetPickerItem(i);
                if (GetHtmlConvertedColor(pickerItemColor.Foreground.BackgroundColor) == GetHtmlConvertedColor(Item.Foreground.BackgroundColor))
                {
                    return i;
                }
            }
            return 0;
        }

        // Function to convert the Color object to 255-based RGB format back to float RGBA format
        Color GetHtmlConvertedColor(Color color)
        {
            //this is a terrible hack, but with the current data stored as an RGBA it is not currently possible to have a proper check.
            //this at least normalizes the difference between some statically defined colors and "computed" colors.
            return ColorUtils.FromHex(ColorUtils.ToHexRGB(color));
        }

        /// <summary>
        /// Only adds swatches; calling it again adds a second set after any existing ones.
        /// </summary>
        public override void Set(Color currentSelectedColor, params Color[] allColors)
        {
            base.Set(currentSelectedColor, allColors);
            SetItem(currentSelectedColor);
            foreach (var p in allColors)
            {
                var item = Create<UIColorPickerItem>(paletteGrid.transform);
                item.SetItem(p);
                item.ItemClickedAction = ItemSelected;
            }
        }

        /// <summary>
        /// The trigger shows the value through its Foreground colour, which GetSelectedItemIndex
        /// reads back.
        /// </summary>
        public override void SetItem(Color color)
        {
            Item.Foreground.BackgroundColor = color;
        }
    }
}
