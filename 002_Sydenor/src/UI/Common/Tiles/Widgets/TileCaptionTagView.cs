/*
 * Renders a coloured caption tag with a single-line label inset 12 units on each side. Set applies
 * the text and colours, TrimSize fits the tag to its text at a fixed height of 40, and
 * LayoutChildren centres the label vertically.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class TileCaptionTagView : UIView
    {
        private const float TextInset = 12;
        private const float DefaultHeigth = 40;

        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();
            
            label = LabelFactory.Design3.Create(transform, nameof(label), 
                LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            // This overrides the factory colour, and Set later replaces it with the caller's text
            // colour.
            label.Color = Colors.White;
            label.name = nameof(label);
            label.OverflowMode = TextOverflowModes.Ellipsis;
            
            NeedsLayoutChildren = true;
        }

        public void Set(string text, Color backgroundColor, Color textColor)
        {
            BackgroundColor = backgroundColor;
            label.Color = textColor;
            label.Text = text;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            label.TrimSize();
            label.Left = TextInset;
            label.CenterY = Height / 2;
            // The label is stretched to the tag width minus both insets, so text wider than the
            // tag ends in an ellipsis.
            label.Width = Width - TextInset - TextInset;
        }

        public void TrimSize()
        {
            label.TrimSize();
            Height = DefaultHeigth;
            // E.g. a label 100 units wide makes the tag 124 wide.
            Width = label.Width + TextInset + TextInset;
            NeedsLayoutChildren = true;
        }
    }
}
