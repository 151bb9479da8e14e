using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Common.Consts;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.PhysicalTraining.Common.Consts;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Common.Factories
{
    /// <summary>
    /// Builds and styles drop-down controls: a standard black look and a Workouts variant with its
    /// own item colours and font.
    /// </summary>
    public static class DropdownFactory
    {

        public const float ItemHeight = 30;
        public const float RightInset = 20;

        public const string IconPath = "Images/Icons/arrow-down";
        
        public static readonly Vector2 IconSize = new(10, 8);
        
        public static UIDropdown Create(Transform parent, string name,
            ButtonSize size = ButtonSize.Plain)
        {
            var dropdown = UIRect.Create<UIDropdown>(parent, name);

            // The listener is added before any item exists, so every item added later gets this
            // look; items added before it would stay unstyled.
            dropdown.OnItemAdded.AddListener((item) =>
            {
                item.BackgroundColor = Colors.White;
                LabelFactory.SetStyle(item.Label, 16);
                item.Label.Color = Colors.Black;
                item.Label.Alignment = TextAnchor.MiddleCenter;
                item.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                item.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            });
            
            // Height is set before SetStyle and SetPreferredWidth so that the width is worked out
            // with the final height and label style.
            dropdown.Height = ButtonFactory.GetHeight(size);

            SetStyle(dropdown);

            dropdown.SetPreferredWidth();

            dropdown.AddComponent<MouseOverPointer>();

            return dropdown;
        }

        public static void SetStyle(UIDropdown dropdown)
        {
            // The shared button style runs first and the lines after it override its background
            // and label settings, so this order must stay.
            ButtonFactory.SetStyle(dropdown, ButtonSize.Plain);
            
            dropdown.BackgroundColor = Colors.Black;
            
            dropdown.ItemHeight = ItemHeight;
            dropdown.Label.Alignment = TextAnchor.MiddleCenter;
            dropdown.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            dropdown.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            
            dropdown.Icon = Resources.Load<Sprite>(IconPath);
            dropdown.Image.Size = IconSize;
            dropdown.Image.Color = Colors.White50;
            dropdown.RightInset = RightInset;
            
            // MaskChildren clips the item rows to the rounded corners of the item list.
            dropdown.ItemsView.SetCornerRadius(12f);
            dropdown.ItemsView.MaskChildren = true;
        }

        /// <summary>
        /// Workouts variant: taller 48-unit rows, a thin border, a larger bold font and
        /// left-aligned, truncated text.
        /// </summary>
        public static class Workouts
        {
            public static UIDropdown Create(Transform parent, string name,
                ButtonSize size = ButtonSize.Plain)
            {
                var dropdown = UIRect.Create<UIDropdown>(parent, name);
                // One ColorBlock is shared by every item's toggle, so changing it after items are
                // added affects all of them.
                var colorBlock = new ColorBlock();
                colorBlock.colorMultiplier = 1.24f;
                colorBlock.highlightedColor = Colors.Workouts.White;
                // The normal colour is mixed from black toward white by 1 / 1.24, about 0.81, so
                // that the 1.24 multiplier brings it back to near full white.
                colorBlock.normalColor = Color.Lerp(Colors.Workouts.Black, Colors.Workouts.White, 1 / colorBlock.colorMultiplier);
                colorBlock.selectedColor = Colors.Workouts.White;
                colorBlock.pressedColor = colorBlock.normalColor;
                colorBlock.disabledColor = Colors.Workouts.Black;
                dropdown.OnItemAdded.AddListener((item) =>
                {
                    item.BackgroundColor = GetBackgroundColor();
                    LabelFactory.SetStyle(item.Label, 24);
                    item.Label.Font = Fonts.Design3.HeadingPro.DoubleExtraBold700;
                    item.Label.Color = Colors.White;
                    item.Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
                    item.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
                    item.Label.OverflowMode = TMPro.TextOverflowModes.Truncate;
                    // ColorBlock is a struct, so each toggle gets its own copy of these values
                    // when it is assigned.
                    item.ToggleComponent.colors = colorBlock;
                    
                    // Each item gets its own pointer handling, unlike the standard variant, where
                    // only the drop-down itself has it.
                    item.AddComponent<MouseOverPointer>();
                });
            
                dropdown.Height = ButtonFactory.GetHeight(size);

                SetStyle(dropdown);

                dropdown.SetPreferredWidth();

                dropdown.AddComponent<MouseOverPointer>();

                return dropdown;
            }

            public static void SetStyle(UIDropdown dropdown)
            {
                ButtonFactory.SetStyle(dropdown, ButtonSize.Plain);
            
                dropdown.BackgroundColor = GetBackgroundColor();
                
                dropdown.ItemHeight = 48;
                dropdown.BorderWidth = 1;
                dropdown.BorderColor = Colors.Workouts.White24;
                dropdown.Label.FontSize = 24;
                dropdown.Label.Font = Fonts.Design3.HeadingPro.DoubleExtraBold700;
                dropdown.Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
                dropdown.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
                dropdown.Label.OverflowMode = TMPro.TextOverflowModes.Truncate;
                dropdown.Icon = Resources.Load<Sprite>(IconPath);
                dropdown.Image.Size = IconSize;
                dropdown.Image.Color = Colors.White;
                dropdown.RightInset = RightInset;
                
                dropdown.SetCornerRadius(8f);
                
                dropdown.ItemsView.SetCornerRadius(8f);
                dropdown.ItemsView.MaskChildren = true;
            }

            /// <summary>
            /// Blends the background toward white by the alpha of White24. If that alpha were 0.24,
            /// the result would be 24% of the way to white, a flat colour that matches a
            /// translucent white layer over the background.
            /// </summary>
            private static Color GetBackgroundColor()
            {
                Color from = Colors.Workouts.Background;
                Color to = Colors.Workouts.White;
                float t = Colors.Workouts.White24.a;
                return Color.Lerp(from, to, t);
            }
        }
    }
}
