/*
 * Menu button with an icon, an optional label below it and a rounded selection view drawn behind
 * the icon. Initialize builds the selection view before it applies the selection state, because
 * SelectionChanged writes to that view. LayoutChildren hides the label when the button is shorter
 * than PreferredHeight and centers the icon alone. Otherwise it stacks the icon and the label
 * around the vertical center. The selection view appears in the select color while the button is
 * selected, or in the hover background while it is hovered but not selected.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Responsive;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ContentMenu.Buttons
{
    public class ContentMenuButton : BaseContentMenuButton, ISupportCompactHeight
    {
        protected virtual Color SelectIconColor => Colors.Design3.Button.Accent.Icon.Default;
        protected virtual Color HoverBackgroundColor => Colors.Design3.Background.Subtle;

        public override UIView NavigationTarget => SelectionView;
        public float CompactHeight => 64;

        protected override void Initialize()
        {
            base.Initialize();

            // Must exist before the SelectionChanged call below, which reads SelectionView without
            // a null check.
            SelectionView = CreateSelectionView();

            //~ Adjust defaults
            Image.Size = new Vector2(40, 40);
            Label.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

            // Applies the unselected state: hides the selection view and sets the default label
            // and icon colors.
            SelectionChanged();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (label != null)
            {
                // With PreferredHeight 90, a button shrunk to its CompactHeight of 64 loses its
                // label.
                label.Active = Height >= PreferredHeight;
            }

            if (label == null || !label.Active)
            {
                Image.Center = Size * 0.5f;
            }
            else
            {
                // Example: a 24-tall label, a 40-tall icon and an 8 gap give 72. In a 90-tall
                // button the icon top is (90-72)/2 = 9 and the label top is 9+40+8 = 57.
                var contentHeight = Label.Height + Image.Height + 8;
                Image.Top = (Height - contentHeight) * 0.5f;
                Label.Top = Image.Bottom + 8;

                Label.TrimWidth();
                // The trimmed label is capped at the button width; longer text ends in the
                // ellipsis set in Initialize.
                Label.Width = Mathf.Min(label.Width, Width);

                Image.CenterX = Label.CenterX = Width * 0.5f;
            }

            SelectionView.Center = Image.Center;
        }

        protected override void SelectionChanged()
        {
            base.SelectionChanged();

            SelectionView.Active = Selected;
            SelectionView.BackgroundColor = SelectBackgroundColor;
            
            if(HasLabel)
            {
               Label.Color = Selected ? SelectTextColor : DefaultTextColor;
            }

            if(HasImage)
            {
                Image.Color = Selected ? SelectIconColor : DefaultIconColor;
            }
        }

        public override void HoverChanged(bool hoverActive)
        {
            base.HoverChanged(hoverActive);
            // The base call has already recolored the label and icon. A selected button keeps its
            // select-colored view, and the null check covers hover events that arrive before
            // Initialize creates the view.
            if (SelectionView == null || Selected)
            {
                return;
            }

            SelectionView.Active = hoverActive;
            SelectionView.BackgroundColor = HoverBackgroundColor;
        }

        protected virtual UIView CreateSelectionView()
        {
            var selectionView = UIView.Create<UIView>(transform, "selectionView");
            selectionView.Size = new Vector2(72, 48);
            selectionView.BackgroundColor = SelectBackgroundColor;
            // The maximal corner radius turns the 72x48 view into a pill.
            selectionView.SetCornerRadius(float.MaxValue);
            selectionView.Active = false;
            // First sibling, so it draws behind the icon and the label.
            selectionView.SetAsFirstSibling();
            return selectionView;
        }
    }
}
