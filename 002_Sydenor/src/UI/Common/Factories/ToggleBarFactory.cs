using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI.ToggleBar;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.Common.Styles;
using TMPro;
using Sydenor.UI.PhysicalTraining;

namespace Sydenor.UI.Common.Factories
{
    /// <summary>
    /// Builds segmented toggle bars: a standard blue-on-black look, a Design3 look with icon and
    /// text items, and a Workouts look.
    /// </summary>
    public static class ToggleBarFactory
    {
        public const float Height = 44;
        public const float Inset = 20;

        public const float CornerRadius = float.MaxValue;
        
        public static UIToggleBar Create(Transform parent, params string[] texts)
        {
            var toggleBar = UIRect.Create<UIToggleBar>(parent, null);
            
            // The listener is added before the items so that each text item is styled as it is
            // created.
            toggleBar.OnItemAdded.AddListener(OnItemAdded);
            
            toggleBar.AddTextItems(texts);
            // Height and style are set before SetPreferredWidth so that the width uses the final
            // inset and height.
            toggleBar.Height = ToggleBarFactory.Height;

            SetStyle(toggleBar);

            toggleBar.SetPreferredWidth();
            toggleBar.AddComponent<MouseOverPointer>();

            return toggleBar;
        }

        public static void SetStyle(UIToggleBar toggleBar)
        {
            toggleBar.Inset = ToggleBarFactory.Inset;
            toggleBar.SetCornerRadius(ToggleBarFactory.CornerRadius);
            // MaskChildren clips the item backgrounds to the bar's pill shape.
            toggleBar.MaskChildren = true;
        }

        private static void OnItemAdded(UIToggleBarItem item)
        {
            item.Background.BackgroundColor = Colors.Black;
            item.Foreground.BackgroundColor = Colors.Blue;

            if (item is UIToggleBarTextItem textItem)
            {
                LabelFactory.SetStyle(textItem.Label, 16);
            }
        }

        /// <summary>
        /// Design3 variant: 92 tall, with icon-and-text items on rounded 46-radius segments.
        /// </summary>
        public static class Design3
        {
            /// <summary>
            /// A radius of 46 is half of the 92-unit bar height, which gives round ends. Keep the
            /// two in step.
            /// </summary>
            private const float CornerRadius = 46;

            public static UIToggleBar Create(Transform parent, string name, 
                UnityEngine.Events.UnityAction<int> onValueChanged = null, params (string,string)[] items)
            {
                var toggleBar = UIRect.Create<UIToggleBar>(parent, name);
                toggleBar.Height = 92;
                toggleBar.OnItemAdded.AddListener(OnItemAdded);
                toggleBar.AddImageTextItems(items);
                Style(toggleBar);
                toggleBar.SetPreferredWidth();
                toggleBar.AddComponent<MouseOverPointer>();
                // A null onValueChanged is passed on as is; it is not filtered out.
                toggleBar.OnValueChanged.AddListener(onValueChanged);
                return toggleBar;
            }

            public static void Style(UIToggleBar toggleBar)
            {
                toggleBar.Inset = 48;
                toggleBar.Space = 0;
                toggleBar.BackgroundColor = Sydenor.UI.Common.Consts.Colors.Design3.Background.Canvas;
                // This uses the outer ToggleBarFactory.CornerRadius (pill shape), not the private
                // 46 used for the items.
                toggleBar.SetCornerRadius(ToggleBarFactory.CornerRadius);
                toggleBar.InnerOffset = new Vector2(4,4);
            }

            private static void OnItemAdded(UIToggleBarItem item)
            {
                item.Background.BackgroundColor = Colors.Design3.Background.Canvas;
                item.Foreground.BackgroundColor = Colors.Design3.Button.Secondary.Background.Rest;
                item.Background.SetCornerRadius(CornerRadius);
                item.Foreground.SetCornerRadius(CornerRadius);

                // Only image-text items get this layout; other item types keep only the colours
                // and radii set above.
                if (item is UIToggleBarImageTextItem labelItem)
                {
                    labelItem.ImageLabel.Space = 16;
                    labelItem.ImageLabel.HorizontalAlignment = global::PeldaRia.UI.HorizontalAlignment.Center;
                    labelItem.ImageLabel.Image.Size = new Vector2(32, 32);
                    LabelFactory.Design3.Style(labelItem.ImageLabel.Label, LabelStyles.Text24Bold, Colors.Design3.Text.Default);
                }
            }
        }
        
        /// <summary>
        /// Workouts variant: flat 8-radius corners, no inset, and a white foreground on the canvas
        /// colour.
        /// </summary>
        public static class Workouts
        {
            public const float Height = 52;
            
            public static UIToggleBar Create(Transform parent, params string[] texts)
            {
                var toggleBar = UIRect.Create<UIToggleBar>(parent, null);
            
                // Text items here keep the library's default label style; only background,
                // foreground and corners are set.
                toggleBar.OnItemAdded.AddListener((item) =>
                {
                    item.Background.BackgroundColor = Colors.Design3.Background.Canvas;
                    item.Foreground.BackgroundColor = Colors.Workouts.White;
                    item.Background.SetCornerRadius(8);
                    item.Foreground.SetCornerRadius(8);
                });
            
                toggleBar.AddTextItems(texts);
                toggleBar.Height = ToggleBarFactory.Workouts.Height;

                SetStyle(toggleBar);

                toggleBar.SetPreferredWidth();
                toggleBar.AddComponent<MouseOverPointer>();

                return toggleBar;
            }

            public static void SetStyle(UIToggleBar toggleBar)
            {
                toggleBar.Inset = 0;
                toggleBar.Space = 0;
                toggleBar.BackgroundColor = Colors.Design3.Background.Canvas;
                toggleBar.SetCornerRadius(8);
                toggleBar.InnerOffset = new Vector2(4,4);
            }
        }
    }
}
