/*
 * Holds a pair of delegates for a SimpleButton: one positions the button's image and label, and
 * the other computes its preferred size. The LayoutType constructor, also reached through the
 * implicit conversion, picks both delegates through two switches. The other constructor takes
 * caller-supplied delegates for custom layouts. Layout and PreferredSize pass null for any part
 * the button lacks, so each function must handle a missing image or label. Preferred widths add
 * the content to the left and right insets and clamp the sum between MinWidth and CorrectMaxWidth;
 * the height comes from the button.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI;
using Sydenor.UI.Common.Views;
using UnityEngine;

namespace Sydenor.UI.Common.Buttons
{
    public class SimpleButtonLayout
    {
        public enum LayoutType
        {
            IconLeftOfText,
            IconRightOfText,
            TextOnly,
            IconOnly,
            IconCircular,
            Custom
        }

        /// <summary>
        /// Positions the image and label inside the button; the image and label arguments may be
        /// null.
        /// </summary>
        private readonly Action<SimpleButton, UIImage, UILabel> layoutFunction;
        /// <summary>
        /// Returns the button's preferred size; the image and label arguments may be null.
        /// </summary>
        private readonly Func<SimpleButton, UIImage, UILabel, Vector2> sizeFunction;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public SimpleButtonLayout(LayoutType type)
        {
            // The switches have no case for Custom and would throw, so this constructor falls back
            // to IconLeftOfText with a warning.
            if (type == LayoutType.Custom)
            {
                Log.Warn("To set custom layout in SimpleButtonLayout, use constructor with layoutFunc");
                type = LayoutType.IconLeftOfText;
            }

            layoutFunction = GetLayoutFunction(type);
            sizeFunction = GetSizeFunction(type);
        }

        /// <summary>
        /// Lets a LayoutType be passed wherever a layout is expected; each conversion builds a new
        /// instance.
        /// </summary>
        public static implicit operator SimpleButtonLayout(LayoutType type)
        {
            return new SimpleButtonLayout(type);
        }

        /// <summary>
        /// Neither delegate is checked, so a null one throws when Layout or PreferredSize invokes
        /// it.
        /// </summary>
        public SimpleButtonLayout(Action<SimpleButton, UIImage, UILabel> layoutFunc,
            Func<SimpleButton, UIImage, UILabel, Vector2> sizeFunc)
        {
            layoutFunction = layoutFunc;
            sizeFunction = sizeFunc;
        }

        public void Layout(SimpleButton button)
        {
            layoutFunction.Invoke(button, button.HasImage ? button.Image : null, button.HasLabel ? button.Label : null);
        }

        public Vector2 PreferredSize(SimpleButton button)
        {
            return sizeFunction.Invoke(button, button.HasImage ? button.Image : null, button.HasLabel ? button.Label : null);
        }

        private Action<SimpleButton, UIImage, UILabel> GetLayoutFunction(LayoutType type)
        {
            switch (type)
            {
                case LayoutType.TextOnly:
                    return TextOnlyLayout;
                case LayoutType.IconOnly:
                    return ImageOnlyLayout;
                case LayoutType.IconCircular:
                    return ImageCircularLayout;
                case LayoutType.IconLeftOfText:
                    // The lambda fixes iconLeft so both horizontal types share one layout routine.
                    return (b, i, l) => HorizontalLayout(b, i, l, true);
                case LayoutType.IconRightOfText:
                    return (b, i, l) => HorizontalLayout(b, i, l, false);
                default:
                    // Custom is replaced before this call, so only values outside the named
                    // members reach here.
                    throw new NotImplementedException($"no layout function for type {type:G}");
            }
        }

        private Func<SimpleButton, UIImage, UILabel, Vector2> GetSizeFunction(LayoutType type)
        {
            switch (type)
            {
                case LayoutType.TextOnly:
                    return TextOnlySize;
                case LayoutType.IconOnly:
                    return ImageOnlySize;
                case LayoutType.IconCircular:
                    return ImageCircularSize;
                case LayoutType.IconLeftOfText:
                case LayoutType.IconRightOfText:
                    return HorizontalSize;
                default:
                    throw new NotImplementedException($"no width function for type {type:G}");
            }
        }

        private static Vector2 TextOnlySize(SimpleButton button, UIImage image, UILabel label)
        {
            float labelWidth = (label == null)
                ? 0
                : label.GetTrimmedSize().x;

            // Example: insets 20 + 20 and a label 100 wide give 140; if MinWidth is 160, the
            // result is 160.
            return new Vector2(Mathf.Clamp(button.LeftInset + button.RightInset + labelWidth, button.MinWidth, button.CorrectMaxWidth), button.Height);
        }

        private static void TextOnlyLayout(SimpleButton button, UIImage image, UILabel label)
        {
            if (label == null)
            {
                return;
            }

            // The text-only layout hides the image, which is also how the horizontal layout gives
            // up when there is no room for both.
            if (image != null)
            {
                image.Active = false;
            }

            // The label is trimmed to the space inside the insets, then centered there. With width
            // 200, left inset 20 and right inset 40, centerX = 20 + 140 / 2 = 90.
            label.TrimSize(button.Width - button.LeftInset - button.RightInset);
            float centerX = button.LeftInset + (button.Width - button.LeftInset - button.RightInset) / 2f;
            label.CenterY = button.Height / 2f;
            label.CenterX = centerX;
        }

        private static Vector2 ImageOnlySize(SimpleButton button, UIImage image, UILabel label)
        {
            float imageWidth = (image == null)
                ? 0
                : image.Width;

            return new Vector2(Mathf.Clamp(button.LeftInset + button.RightInset + imageWidth, button.MinWidth, button.CorrectMaxWidth), button.Height);
        }

        private static void ImageOnlyLayout(SimpleButton button, UIImage image, UILabel label)
        {
            if (image == null)
            {
                return;
            }

            if (label != null)
            {
                label.Active = false;
            }

            // The image is centered inside the insets without being trimmed, so a wide image can
            // overrun them.
            float centerX = button.LeftInset + (button.Width - button.LeftInset - button.RightInset) / 2f;
            image.CenterY = button.Height / 2f;
            image.CenterX = centerX;
        }

        private static Vector2 ImageCircularSize(SimpleButton button, UIImage image, UILabel label)
        {
            // Always a square of the button's height, whatever the insets or content.
            return new Vector2(button.Height, button.Height);
        }

        private static void ImageCircularLayout(SimpleButton button, UIImage image, UILabel label)
        {
            if (image == null)
            {
                return;
            }

            if (label != null)
            {
                label.Active = false;
            }

            // Centered on the whole button, ignoring the insets.
            image.Center = button.Size / 2;
        }

        /// <summary>
        /// Returns true when the image, the label or both are missing, with the size taken from the
        /// one-part rule or the button. It returns false only when both are present, and the caller
        /// then ignores the size.
        /// </summary>
        private static bool FallbackSize(SimpleButton button, UIImage image, UILabel label, out Vector2 size)
        {
            if (image == null && label != null)
            {
                size = TextOnlySize(button, image, label);
                return true;
            }
            if (image != null && label == null)
            {
                size = ImageOnlySize(button, image, label);
                return true;
            }
            if (image == null && label == null)
            {
                size = button.Size;
                return true;
            }

            size = button.Size;
            return false;
        }

        private static bool FallbackLayout(SimpleButton button, UIImage image, UILabel label)
        {
            if (image == null && label != null)
            {
                TextOnlyLayout(button, image, label);
                return true;
            }

            if (image != null && label == null)
            {
                ImageOnlyLayout(button, image, label);
                return true;
            }

            // With neither part present nothing is positioned, but true still stops the horizontal
            // layout.
            if (image == null && label == null)
            {
                return true;
            }

            return false;
        }

        private static Vector2 HorizontalSize(SimpleButton button, UIImage image, UILabel label)
        {
            if (FallbackSize(button, image, label, out var size))
            {
                return size;
            }

            // Example: insets 10 + 10, image 24, Space 8 and label 60 give 112 before clamping.
            return new Vector2(Mathf.Clamp(button.LeftInset + button.RightInset + image.Width + button.Space + label.GetTrimmedSize().x, button.MinWidth, button.CorrectMaxWidth), button.Height);
        }

        private static void HorizontalLayout(SimpleButton button, UIImage image, UILabel label, bool iconLeft)
        {
            if (FallbackLayout(button, image, label))
            {
                return;
            }

            // Width left for the label after the image and gap. With width 100, insets 10 + 10,
            // image 24 and Space 8, it is 48. At zero or below, only the label is shown.
            float labelMaxWidth = (button.Width - button.LeftInset - button.RightInset) - image.Width - button.Space;
            if (labelMaxWidth <= 0)
            {
                TextOnlyLayout(button, image, label);
                return;
            }
            label.TrimSize(labelMaxWidth);

            float totalWidth = label.Width + button.Space + image.Width;
            // startX centers the trimmed group inside the insets. If the label trims to 40, the
            // total is 72, startX = (80 - 72) / 2 = 4, and image.Left = 10 + 4 = 14.
            float startX = (button.Width - button.LeftInset - button.RightInset - totalWidth) / 2f;

            image.CenterY = button.Height / 2f;
            label.CenterY = button.Height / 2f;

            if (iconLeft)
            {
                // Each second element is placed from the first one's right edge, so the first must
                // be positioned before it.
                image.Left = button.LeftInset + startX;
                label.Left = image.Right + button.Space;
            }
            else
            {
                label.Left = button.LeftInset + startX;
                image.Left = label.Right + button.Space;
            }
        }
    }
}
