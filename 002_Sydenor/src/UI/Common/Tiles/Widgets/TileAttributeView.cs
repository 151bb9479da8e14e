/*
 * Lays out an icon-and-label attribute in one of three size classes picked from its height. Above
 * 70 it uses a large stacked layout, above 60 a medium stacked one, and otherwise the base class's
 * inline layout.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class TileAttributeView : UIImageLabel
    {
        private bool LargeTile => Height > 70;
        private bool MediumTile => Height > 60 && !LargeTile;
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Large uses a 40-unit icon and font size 24; medium and small use 32 and 20.
            var iconSize = LargeTile ? 40 : 32;
            Image.Size = new Vector2(iconSize, iconSize);

            Label.FontSize = LargeTile ? 24 : 20;
            TrimWidth();

            // Small tiles keep the base class's positions; only the sizes and the width change.
            if (!MediumTile && !LargeTile)
            {
                return;
            }

            Label.CenterX = Width * 0.5f;
            Label.Bottom = Height;
            Image.CenterX = Width * 0.5f;
            Image.Bottom = Label.Top - Space;
        }

        public void TrimWidth()
        {
            Label.TrimSize();
            // Stacked layouts take the wider of label and icon. The inline layout adds both widths
            // plus the gap.
            Width = MediumTile || LargeTile
                ? Mathf.Max(Label.Width, Image.Width)
                : Label.Width + Image.Width + Space;
        }
    }
}
