/*
 * Builds UIButton variants under three sets of sizing and colour rules. The top-level Create sets
 * minimum width, height and label style, then applies text and icon, then sizes the width: from
 * content for Plain style, or equal to the height for Round. The colour helpers call Create and
 * only then overwrite colours. Workouts has its own height, font, corner-radius, inset and spacing
 * tables keyed on ButtonSize, and passing Large to them throws NotImplementedException. Design3
 * takes every metric and colour from a Styles.ButtonStyle object and also wires click handlers,
 * analytics and a spinner.
 */
using System;
using System.Threading.Tasks;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Factories
{
    public static class ButtonFactory
    {
        /// <summary>
        /// Height for Mini and Small buttons. The same value is also used as a horizontal inset by
        /// CreateOnBoardingSecondary and Workouts.GetInsets, so changing it widens those buttons as
        /// well.
        /// </summary>
        public const float SmallHeight = 24f;
        public const float PlainHeight = 44;
        public const float LargeHeight = 90;
        /// <summary>
        /// Assigned as MinWidth by Create, CreateWithBorder and CreateTimeoutButton, so Plain
        /// buttons from those methods keep this as their lower width bound.
        /// </summary>
        public const float MinWidth = 148f;
        
        public const float SmallWidth = 48;

        /// <summary>
        /// Each colour helper in this block builds through Create and sets colours only afterwards.
        /// Width and shape therefore depend only on size, style, text and icon, and the colours can
        /// change without affecting layout.
        /// </summary>
        public static UIButton CreateWhite(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.White;
            button.Label.Color = Colors.Black;
            
            return button;
        }
        
        public static UIButton CreateBlue(Transform parent, string text, Sprite icon = null, 
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Blue;
            button.Label.Color = Colors.White;
            
            return button;
        }
        
        public static UIButton CreateGreen(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Green;
            button.Label.Color = Colors.White;
            
            return button;
        }
        
        /// <summary>
        /// Clear background with a 60% white label gives a text-only button, while the size, icon
        /// and rounding still come from Create.
        /// </summary>
        public static UIButton CreateTransparent(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Clear;
            button.Label.Color = Colors.White60;
            
            return button;
        }
        
        public static UIButton CreateOrange(Transform parent, string text, Sprite icon = null, 
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Orange;
            button.Label.Color = Colors.White;
            
            return button;
        }

        public static UIButton CreateBlack(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            // The background stays white because the Unity Button colour tint multiplies the
            // target graphic's own colour by the ColorBlock colour. With a white base the block
            // below decides the visible colour: black at rest or pressed, blue when highlighted or
            // selected, gray when disabled.
            button.BackgroundColor = Colors.White;
            // Navigation mode None keeps keyboard and controller navigation from moving focus onto
            // or off this button.
            button.ButtonComponent.navigation = new UnityEngine.UI.Navigation(){ mode = UnityEngine.UI.Navigation.Mode.None };
            // colorMultiplier 1 leaves the block's colours unscaled, and fadeDuration 0.1 makes
            // each state change blend over a tenth of a second.
            button.ButtonComponent.colors = new ColorBlock
            {
                normalColor = Colors.Black,
                highlightedColor = Colors.Blue, 
                pressedColor = Colors.Black, 
                selectedColor = Colors.Blue, 
                disabledColor = Colors.Gray,
                colorMultiplier = 1f, 
                fadeDuration = 0.1f
            };
            button.Label.Color = Colors.White;
            
            return button;
        }
        
        public static UIButton CreateBlack25(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Black25;
            button.Label.Color = Colors.White;
            
            return button;
        }

        /// <summary>
        /// As in Create, the style is applied before the text, so the label is trimmed and the
        /// preferred width measured at the final font size.
        /// </summary>
        public static UIButtonWithBorder CreateWithBorder(Transform parent, string text, Color backgroundColor,
            Color labelColor, Color borderColor, int borderSize, Sprite icon = null, ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain)
        {
            // Same sequence as Create, except the height is assigned after text and icon rather
            // than before styling. The button type here also carries border colour and size.
            var button = UIRect.Create<UIButtonWithBorder>(parent);
            button.MinWidth = MinWidth;
            SetStyle(button, size);
            if (text != null)
            {
                button.Text = text;
                button.Label.TrimSize();
            }

            if (icon != null)
            {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }

            // The height must be set before the switch below, because Round copies it into the
            // width.
            button.Height = GetHeight(size);

            // Plain fits the width to the content, and Round makes the button square. For example,
            // a Large button becomes 90 by 90. Any other style value leaves the width as
            // UIRect.Create produced it.
            switch (style)
            {
                case ButtonStyle.Plain:
                    button.SetPreferredWidth();
                    break;
                case ButtonStyle.Round:
                    button.Width = button.Height;
                    break;
            }

            button.BackgroundColor = backgroundColor;
            button.Label.Color = labelColor;
            button.BorderColor = borderColor;
            button.BorderSize = borderSize;
            button.AddComponent<MouseOverPointer>();
            return button;
        }
        
        /// <summary>
        /// A plain button with a countdown circle that runs its TimedAction once countdownDuration
        /// seconds have passed.
        /// </summary>
        public static UIButton CreateTimeoutButton(Transform parent, string text, int countdownDuration, Color backgroundColor)
        {
            // The countdown behaviour lives in TimeoutButton. This method only gives it the Plain
            // metrics: height 44, font 16, minimum width 148.
            var button = UIRect.Create<Sydenor.UI.Training.Dialog.TimeoutButton>(parent);
            button.MinWidth = MinWidth;
            button.Height = GetHeight(ButtonSize.Plain);
            // With no size argument, SetStyle uses the Plain font size 16 to match the Plain
            // height set just above.
            SetStyle(button);
            button.Text = text;
            button.Label.TrimSize();
            button.BackgroundColor = backgroundColor;
            button.Label.Color = Colors.White;
            button.CountdownDuration = countdownDuration;
            // The width is measured last, after text, font and colours are final.
            button.SetPreferredWidth();
            button.AddComponent<MouseOverPointer>();
            return button;
        }

        public static UIButtonWithBorder CreateOnBoardingSecondary(Transform parent, string text, string name = null)
        {
            // Uses an 8% white fill, with 80% white for both label and border, and a 1-unit
            // border. No icon is used and the default Plain size and style apply.
            var button = CreateWithBorder(parent, text, Colors.White8, Colors.White80, Colors.White80, 1);
            // Widens both insets to 24 and then measures the width again. CreateWithBorder has
            // already computed the preferred width with the default insets, so without the second
            // SetPreferredWidth the new insets would not be reflected in the width.
            button.LeftInset = button.RightInset = SmallHeight;
            button.SetPreferredWidth();
            // The GameObject name is replaced only when one is given; otherwise the name from
            // UIRect.Create is kept.
            if (name != null)
            {
                button.name = name;
            }
            
            return button;
        }

        public static UIIconButton CreateIconButton(Transform parent, Sprite icon, Vector2? iconSize = null)
        {
            var button = UIRect.Create<UIIconButton>(parent);
            button.Icon = icon;
            // Without an explicit size, the icon is drawn at half its native size. For example, a
            // 64 by 48 sprite is shown at 32 by 24.
            button.Image.Size = iconSize ?? button.Image.NativeSize / 2f;
            // The button is a square whose side is 1.82 times the larger icon side, which leaves
            // padding around the icon. In the example above, 32 gives a side of 58.24.
            var size = Mathf.Max(button.Image.Width, button.Image.Height) * 1.82f;
            button.Size = new Vector2(size, size);
            button.BackgroundColor = Colors.Clear;
            // A radius of half the side turns the square into a circle.
            button.SetCornerRadius(size / 2);
            button.AddComponent<MouseOverPointer>();

            return button;
        }

        public static UIButton Create(Transform parent, string text, Sprite icon, ButtonSize size, ButtonStyle style)
        {
            var button = UIRect.Create<UIButton>(parent);
            button.MinWidth = MinWidth;
            button.Height = GetHeight(size);
            // SetStyle does not change the height in the shown code, so setting the height just
            // before it has no effect on its result.
            SetStyle(button, size);
            if (text != null)
            {
                button.Text = text;
                button.Label.TrimSize();
            }

            if (icon != null)
            {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }

            // Plain fits the width to the text and icon, and Round makes the width equal to the
            // height. Any other style leaves the width unchanged.
            switch (style)
            {
                case ButtonStyle.Plain:
                    button.SetPreferredWidth();
                    break;
                case ButtonStyle.Round:
                    button.Width = button.Height;
                    break;
            }

            button.AddComponent<MouseOverPointer>();
            return button;
        }

        /// <summary>
        /// Applies only the label font and the rounding. Height, width and colours are left to the
        /// callers.
        /// </summary>
        public static void SetStyle(UIButton button, ButtonSize size = ButtonSize.Plain)
        {
            var fontSize = GetFontSize(size);

            LabelFactory.SetStyle(button.Label, fontSize, FontTypeFace.Proportional);
            // Passing float.MaxValue requests maximal rounding that does not depend on the current
            // height, which callers such as Create may still change after this call.
            button.SetCornerRadius(float.MaxValue);
        }

        /// <summary>
        /// Mini and Small share 24, Large is 90, and Plain or any unlisted value falls back to 44.
        /// </summary>
        public static float GetHeight(ButtonSize buttonSize)
        {
            switch (buttonSize)
            {
                case ButtonSize.Plain:
                    return PlainHeight;
                case ButtonSize.Large:
                    return LargeHeight;
                case ButtonSize.Mini:
                case ButtonSize.Small:
                    return SmallHeight;
                default:
                    return PlainHeight;
            }
        }

        /// <summary>
        /// Font sizes that pair with GetHeight: 12 for Mini and Small, 16 for Plain, 36 for Large.
        /// Unlisted values also get 16.
        /// </summary>
        public static int GetFontSize(ButtonSize buttonSize)
        {
            switch (buttonSize)
            {
                case ButtonSize.Mini:
                case ButtonSize.Small:
                    return 12;
                case ButtonSize.Plain:
                    return 16;
                case ButtonSize.Large:
                    return 36;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// These constants hide the outer ones of the same name. Inside this class SmallHeight,
        /// PlainHeight and MinWidth mean 40, 56 and 44, which is why GetInsets must write
        /// ButtonFactory.SmallHeight to reach the outer 24.
        /// </summary>
        public static class Workouts
        {
            public const float TinyHeight = 26;
            public const float SmallHeight = 40;
            public const float PlainHeight = 56;
            public const float MinWidth = 44;

            /// <summary>
            /// The icon is tinted the same dark colour as the label. The tint is set even when no
            /// icon was passed.
            /// </summary>
            public static UIButton CreateJonquil(Transform parent, string text, Sprite icon = null,
                ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain,
                IconPosition iconPosition = IconPosition.Left)
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Common.Consts.Colors.Workouts.Jonquil;
                button.Label.Color = Common.Consts.Colors.Workouts.Black;
                button.Image.Color = Common.Consts.Colors.Workouts.Black;

                return button;
            }

            /// <summary>
            /// A dark fill with a light label, icon and 1-unit light border, so the shape stays
            /// visible on a dark background.
            /// </summary>
            public static UIButton CreateBlack(Transform parent, string text, Sprite icon = null,
                ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain,
                IconPosition iconPosition = IconPosition.Left)
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Common.Consts.Colors.Workouts.Black;
                button.Label.Color = Common.Consts.Colors.Workouts.Light;
                button.Image.Color = Common.Consts.Colors.Workouts.Light;
                button.BorderWidth = 1;
                button.BorderColor = Common.Consts.Colors.Workouts.Light;
                return button;
            }

            /// <summary>
            /// SetStyle runs first, so the height, font, insets and Square width are in place
            /// before TrimSize and SetPreferredWidth measure the content. Square keeps the width
            /// SetStyle copied from the height.
            /// </summary>
            public static UIButton Create(Transform parent, string text, Sprite icon,
                ButtonSize size, ButtonStyle style, IconPosition iconPosition)
            {
                var button = UIRect.Create<UIButton>(parent);

                SetStyle(button, style, size, iconPosition);

                if (text != null)
                {
                    button.Text = text;
                    button.Label.TrimSize();
                }

                if (icon != null)
                {
                    button.Icon = icon;
                    button.Image.SetNativeSize();
                }

                if (style == ButtonStyle.Plain)
                {
                    button.SetPreferredWidth();
                }

                return button;
            }

            /// <summary>
            /// Can also restyle an existing button. Every property it touches is overwritten, and
            /// the mouse-over component is added at most once.
            /// </summary>
            public static void SetStyle(UIButton button, ButtonStyle style = ButtonStyle.Plain,
                ButtonSize size = ButtonSize.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                button.MinWidth = MinWidth;
                var inset = GetInsets(size);
                button.LeftInset = inset;
                button.RightInset = inset;
                button.Space = GetSpace(size);
                
                var fontSize = GetFontSize(size);
                var font = GetFont(size);
                LabelFactory.SetStyle(button.Label, fontSize, font);

                var cornerRadius = GetCornerRadius(style, size);
                button.SetCornerRadius(cornerRadius);
                button.IconPosition = iconPosition;
                // The height is assigned before the Square check, because the square width copies
                // it.
                button.Height = GetHeight(size);
                if (style == ButtonStyle.Square)
                {
                    button.Width = button.Height;
                }

                // The check keeps repeated SetStyle calls on the same button from stacking
                // MouseOverPointer components.
                if (button.GetComponent<MouseOverPointer>() == null)
                {
                    button.AddComponent<MouseOverPointer>();
                }
            }

            /// <summary>
            /// Small gives 40, and Plain, Mini or any other value gives 56. Unlike the outer
            /// GetHeight, Mini is not grouped with Small here.
            /// </summary>
            public static float GetHeight(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small:
                        return SmallHeight;
                    case ButtonSize.Large:
                        throw new NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return PlainHeight;
                }
            }

            /// <summary>
            /// Small uses the regular weight and every other size except Large uses the bold
            /// weight. This pairs with GetFontSize below: 16 with regular, 24 with bold.
            /// </summary>
            public static TMP_FontAsset GetFont(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small:
                        return Fonts.Design3.HeadingPro.DoubleRegular500;
                    case ButtonSize.Large:
                        throw new NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return Fonts.Design3.HeadingPro.DoubleBold600;
                }
            }

            public static int GetFontSize(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small:
                        return 16;
                    case ButtonSize.Large:
                        throw new NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 24;
                }
            }

            /// <summary>
            /// Square returns 0 before the size switch is reached, so a Square button gets sharp
            /// corners even for Large. Otherwise the radius is 4 for Small and 8 for Plain or any
            /// other size.
            /// </summary>
            public static float GetCornerRadius(ButtonStyle style, ButtonSize buttonSize)
            {
                if (style == ButtonStyle.Square)
                {
                    return 0;
                }
                
                switch (buttonSize)
                {
                    case ButtonSize.Small:
                        return 4;
                    case ButtonSize.Large:
                        throw new NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 8;
                }
            }

            /// <summary>
            /// Small gives 16. Plain or any other size gives the outer ButtonFactory.SmallHeight of
            /// 24, not this class's SmallHeight of 40.
            /// </summary>
            public static float GetInsets(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small:
                        return 16;
                    case ButtonSize.Large:
                        throw new NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return ButtonFactory.SmallHeight;
                }
            }

            /// <summary>
            /// Both listed sizes give an 8-unit gap between icon and label.
            /// </summary>
            public static float GetSpace(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small:
                        return 8;
                    case ButtonSize.Large:
                        throw new NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 8;
                }
            }

            /// <summary>
            /// This nested enum hides the outer ButtonStyle inside Workouts, so every ButtonStyle
            /// parameter in this class means Plain or Square from here, not Plain or Round.
            /// </summary>
            public enum ButtonStyle
            {
                Plain,
                Square
            }
        }

        public static class Design3
        {
            public static SimpleButton Create(Transform parent, string name, Styles.ButtonStyle style,
                string text = null, Sprite icon = null, bool analytics = true, Action action = null,
                Func<Task> asyncAction = null, Action onClick = null, bool sizeToContent = true, bool isPill = false)
            {
                // Combining the delegates means action and onClick are both attached as one
                // handler. If both are null the result stays null and no Action handler is added.
                action += onClick;
                var button = UIRect.Create<SimpleButton>(parent, name);
                button.ButtonLayout = style.ButtonLayout;
                // A null text becomes an empty string, so the label exists but shows nothing.
                button.Text = text ?? string.Empty;
                button.Icon = icon;
                // The image is hidden when there is no icon, so an icon-less button is laid out as
                // text only.
                button.Image.Active = icon != null;

                // Styling comes before the pill radius and sizing. The pill radius reads the
                // height set by Style, and SetPreferredSize measures with the style's insets,
                // spacing and font already applied.
                Style(button, style);
                // A pill rounds its ends fully.
                if (isPill)
                    button.SetCornerRadius(button.Height / 2);
                if (sizeToContent)
                    button.SetPreferredSize();
                if (analytics)
                {
                    button.AddAddressableButtonAnalytics();
                }

                if (action != null)
                {
                    button.Action += action;
                }

                // An async action also gets a spinner through button.Spinner().
                if (asyncAction != null)
                {
                    button.AsyncAction += asyncAction;
                    button.Spinner();
                }

                return button;
            }

            /// <summary>
            /// Applies all metrics and colours from the style object, and can restyle an existing
            /// SimpleButton.
            /// </summary>
            public static void Style(SimpleButton button, Styles.ButtonStyle style)
            {
                button.Height = style.Height;
                button.SetCornerRadius(style.CornerRadius);
                button.Space = style.Space;
                button.RightInset = style.Inset;
                button.LeftInset = style.Inset;
                button.ButtonLayout = style.ButtonLayout;
                button.MinWidth = style.MinWidth;

                // A border is created only for a positive BorderSize. The cast to int truncates,
                // so 1.5 becomes 1 and any size below 1 yields a border of thickness 0.
                if (style.BorderSize > 0)
                {
                    var border = button.Border();
                    border.BorderThickness = (int)style.BorderSize;
                    border.Color = style.ButtonColors.Border.Rest;
                }

                // Only the rest colours are set directly here. The full colour set is handed to
                // HoverColors on the next line.
                button.BackgroundColor = style.ButtonColors.Background.Rest;
                button.HoverColors().ButtonColors = style.ButtonColors;

                // A style without a LabelStyle leaves the label's font and colour as they were.
                if (style.LabelStyle != null)
                {
                    LabelFactory.Design3.Style(button.Label, style.LabelStyle, style.ButtonColors.Text.Rest);
                }

                button.Image.Color = style.ButtonColors.Icon.Rest;
                // The icon is always square, IconSize on each side.
                button.Image.Size = new Vector2(style.IconSize, style.IconSize);

                button.MouseOver();
            }
        }
    }
}
