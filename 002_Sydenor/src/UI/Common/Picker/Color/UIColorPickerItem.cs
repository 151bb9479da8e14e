/*
 * Palette swatch whose value is its Foreground background colour. A click reports that colour
 * through ItemClickedAction.
 */
using Sydenor.UI.Common.Picker;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Color
{
    using Color = UnityEngine.Color;

    public class UIColorPickerItem : UIPickerItem<Color>
    {
        const int defaultSize = 50;
        const int defaultBorderWidth = 3;

        protected override void Initialize()
        {
            base.Initialize();

            // The colour is read at click time, so the handler receives whatever the swatch
            // currently shows.
            OnClick.AddListener(() => { ItemClickedAction?.Invoke(Foreground.BackgroundColor); });
        }

        public override void SetItem(Color color)
        {
            Foreground.BackgroundColor = color;
        }
    }
}
