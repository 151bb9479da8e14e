/*
 * Round palette cell that shows a gender icon on a black foreground, tinted by gender, and reports
 * its Data when clicked. Initialize creates the icon, so SetItem must come after it.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Picker;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Picker.Gender
{
    public class UIGenderPickerItem : UIPickerItem<GenderViewData>
    {
        private UIImage icon;
        public GenderViewData Data { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            icon = Create<UIImage>(Foreground.transform);
            Foreground.BackgroundColor = Colors.Black;
            // Data is read at click time, so it is null if the cell is clicked before SetItem has
            // run.
            OnClick.AddListener(() => { ItemClickedAction?.Invoke(Data); });
        }

        public override void SetItem(GenderViewData item)
        {
            Data = item;

            icon.Sprite = item.Icon;
            // The icon is drawn at half its sprite's native size.
            icon.Size = icon.NativeSize / 2;
            icon.Color = GetIconColor(item.Gender);
        }

        UnityEngine.Color GetIconColor(UserGender gender)
        {
            switch (gender)
            {
                case UserGender.Male: return Colors.Blue;
                case UserGender.Female: return Colors.Pink;
                // Genders without a dedicated colour are tinted white.
                default: return Colors.White;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Uses the same centred arguments and zero offsets that the base applies to
            // Foreground.
            icon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
        }
    }
}
