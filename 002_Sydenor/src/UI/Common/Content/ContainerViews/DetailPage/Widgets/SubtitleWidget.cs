/*
 * Shows a text in at most two bold lines and, when the text needs more than two lines, also shows
 * a "show more" label and icon and lets the whole widget act as a button that opens a dialog with
 * the full text. Setting Text collapses runs of blank lines, puts the result into the first label
 * and forces a layout. Layout measures the text at the current width to decide which lines and
 * extras are visible and how tall the widget is. Hover recolors the labels and swaps the icon only
 * while the button is active.
 */
using System;
using System.Text.RegularExpressions;
using PeldaRia.UI;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using TMPro;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    public class SubtitleWidget : SimpleButton
    {
        private const float LineHeight = 40f;
        private const float MoreButtonInset = 24f;
        private const float MoreButtonSpacing = 8f;
        private const float IconSize = 32f;
        /// <summary>
        /// Static, so every instance shares the two sprites, loaded by the first instance that
        /// initializes.
        /// </summary>
        private static Sprite iconSprite;
        private static Sprite iconHoverSprite;

        private UILabel firstLine;
        private UILabel secondLine;
        private UILabel moreLine;
        private UIImage icon;
        /// <summary>
        /// Unmodified text, returned by Text and shown in the dialog; the labels get the
        /// blank-line-collapsed copy.
        /// </summary>
        private string originalText;

        public string Text { get => originalText; set => SetText(value); }
        public bool ForceButtonActive { get; set; } = false;
        /// <summary>
        /// True when the text needs more than two lines, or when forced by ForceButtonActive.
        /// </summary>
        public bool ButtonActive { get => moreLine.Active || ForceButtonActive; }

        protected override void Initialize()
        {
            base.Initialize();

            LayoutChildrenMode = UIRect.LayoutChildrenModeType.Width;
            Size = new Vector2(840f, 80f);

            if (iconSprite == null)
            {
                iconSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-show_more_desc");
            }

            if (iconHoverSprite == null)
            {
                iconHoverSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-show_more_desc-hover");
            }

            // The first callback does nothing and the second returns the current Size, so the
            // button's sizing follows this widget's own layout.
            ButtonLayout = new SimpleButtonLayout((_, __, ___) => { }, (_, __, ___) => Size);
            var hoverColors = this.HoverColors(true);
            // All four state colors are clear, so no button background shows; hover feedback comes
            // from HoverChanged instead.
            hoverColors.ButtonColors = new Sydenor.UI.Common.Styles.ButtonColors(
                new Sydenor.UI.Common.Styles.StateColors(Colors.Clear),
                new Sydenor.UI.Common.Styles.StateColors(Colors.Clear),
                new Sydenor.UI.Common.Styles.StateColors(Colors.Clear),
                new Sydenor.UI.Common.Styles.StateColors(Colors.Clear)
            );
            hoverColors.OnHoverStateChanged = HoverChanged;
            Action = ShowDialog;

            firstLine = LabelFactory.Design3.Create(transform, "firstLine", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            firstLine.Height = LineHeight;

            secondLine = LabelFactory.Design3.Create(transform, "secondLine", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            secondLine.OverflowMode = TextOverflowModes.Ellipsis;
            secondLine.Height = LineHeight;
            // Text that does not fit the first label continues in the second, which ends with an
            // ellipsis if it still overflows.
            firstLine.OverflowMode = TextOverflowModes.Linked;
            firstLine.TextComponent.linkedTextComponent = secondLine.TextComponent;

            moreLine = LabelFactory.Design3.Create(transform, "moreLine", LabelStyles.Buttons.Text, Colors.Design3.Text.Default, I18n.Get("DetailPageShowMoreDescription"));
            moreLine.Active = false;

            icon = UIRect.Create<UIImage>(transform, "icon");
            icon.Size = new Vector2(IconSize, IconSize);
            icon.Sprite = iconSprite;
            icon.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            firstLine.Width = Width;
            // Must follow the width assignment, because the measurement uses Width and sets the
            // second line's width and the Height used below.
            UpdateTextWrapping();

            secondLine.Top = firstLine.Bottom;
            icon.CenterY = secondLine.CenterY;
            icon.Right = Width;
            moreLine.CenterY = secondLine.CenterY;
            moreLine.Right = icon.Left - MoreButtonSpacing;
        }

        public override void SetPreferredSize()
        {
            // The preferred size comes from layout, where UpdateTextWrapping sets Height.
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        private void HoverChanged(bool state)
        {
            // Without an active button the widget keeps its muted, non-hover look even while
            // hovered.
            if (!ButtonActive) state = false;
            LabelFactory.Design3.Style(firstLine, LabelStyles.Text24Bold, state ? Colors.Design3.Text.Default : Colors.Design3.Text.Muted);
            LabelFactory.Design3.Style(secondLine, LabelStyles.Text24Bold, state ? Colors.Design3.Text.Default : Colors.Design3.Text.Muted);
            icon.Sprite = state ? iconHoverSprite : iconSprite;
        }

        private void SetText(string text)
        {
            originalText = text;
            firstLine.Text = RemoveLineSpaces(text);
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        private void UpdateTextWrapping()
        {
            var trimmedSize = firstLine.GetTrimmedSize(Width);

            // With LineHeight 40: a measured height of 40 gives one line and Height 40; 80 adds
            // the second line and Height 80; 120 also shows the more label and icon.
            secondLine.Active = trimmedSize.y > LineHeight;
            moreLine.Active = icon.Active = trimmedSize.y > LineHeight * 2f;
            ButtonComponent.enabled = ButtonActive;
            // Narrowed by the more label, spacing, icon and inset so the ellipsis-ended text does
            // not run under them.
            secondLine.Width = moreLine.Active ? Width - moreLine.Width - MoreButtonSpacing - icon.Width - MoreButtonInset : Width;

            Height = secondLine.Active ? LineHeight * 2f : LineHeight;
        }

        private void ShowDialog()
        {
            // Does nothing unless the text overflows two lines or the button is forced active.
            if (!ButtonActive) return;
            var dialog = UIRect.Create<DescriptionDialog>();
            dialog.Text = Text;
            dialog.ShowDialog();
        }

        private static string RemoveLineSpaces(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            // Two or more line breaks, each with any following whitespace, become one newline,
            // e.g. "a\n\n \nb" becomes "a", a newline, "b"; a single break stays.
            return Regex.Replace(text, @"(?:(?:\r\n|\n|\r)\s*){2,}", Environment.NewLine);
        }
    }
}
