/*
 * Creates checkbox-style toggles and switches, each with a MouseOverPointer component added for
 * hover handling. A Design3 variant sizes switches from a SwitchStyle.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Common.Factories
{
    public static class ToggleFactory
    {
        /// <summary>
        /// SetStyle runs before TrimSize, so sizing uses the final background, checkmark, 16-size
        /// label and spacing.
        /// </summary>
        public static UIToggle Create(Transform parent, string text)
        {
            var toggle = UIRect.Create<UIToggle>(parent);
            toggle.Text = text;

            SetStyle(toggle);
            toggle.TrimSize();

            toggle.AddComponent<MouseOverPointer>();
            return toggle;
        }

        public static UISwitch CreateSwitch(Transform parent, string name = null)
        {
            var @switch = UIRect.Create<UISwitch>(parent, name);
            @switch.AddComponent<MouseOverPointer>();
            return @switch;
        }

        /// <summary>
        /// A 42x24 track with corner radius 12, half its height. The handle reuses Space for a
        /// 20x20 size.
        /// </summary>
        public static UISwitch CreateNewSwitch(Transform parent)
        {
            var @switch = CreateSwitch(parent);
            @switch.Size = new Vector2(42f, 24f);
            @switch.SetCornerRadius(12f);

            @switch.Handle.Size = new Vector2(Space, Space);

            return @switch;
        }

        /// <summary>
        /// Shared by every toggle styled through SetStyle; a 20 checkmark inside a 30 background
        /// leaves 5 on each side.
        /// </summary>
        public static readonly Vector2 BackgroundSize = new Vector2(30, 30);
        public static readonly Vector2 CheckmarkSize = new Vector2(20, 20);
        public const float BackgroundCornerRadius = 8f;
        public const float CheckmarkCornerRadius = 5f;

        public const float Space = 20;

        public static void SetStyle(UIToggle toggle)
        {
            toggle.Background.Size = BackgroundSize;
            toggle.Background.SetCornerRadius(BackgroundCornerRadius);
            toggle.Background.BackgroundColor = Colors.White;

            toggle.Checkmark.Size = CheckmarkSize;
            toggle.Checkmark.SetCornerRadius(CheckmarkCornerRadius);
            toggle.Checkmark.BackgroundColor = Colors.Black;

            Factories.LabelFactory.SetStyle(toggle.Label, 16, FontTypeFace.Proportional);

            toggle.Space = Space;
        }

        public static class Design3 
        {
            /// <summary>
            /// Track and handle both get float.MaxValue as corner radius, instead of a radius
            /// computed from the style's height.
            /// </summary>
            public static UISwitch Create(Transform parent, string name, SwitchStyle style)
            {
                var @switch = UIRect.Create<UISwitch>(parent, name);
                @switch.AddComponent<MouseOverPointer>();
                @switch.HandleInset = style.HandleInset;
                @switch.Size = new Vector2(style.Width, style.Height);
                @switch.SetCornerRadius(float.MaxValue);

                @switch.Handle.Size = new Vector2(style.HandleSize, style.HandleSize);
                @switch.Handle.SetCornerRadius(float.MaxValue);
                return @switch;
            }
        }
    }
}
