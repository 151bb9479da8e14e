/*
 * The base list row for an avatar part. It adds a label that shows only when the part is both
 * owned and selected. The label is created after the base initializes, so UpdateSelected and
 * LayoutChildren skip it while it is still null. It is centred vertically and placed in a 152-wide
 * slot 32 from the row's right edge.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    /// <summary>
    /// List view item for displaying a part item from the list
    /// </summary>
    public class PartListViewItem : BasePartListViewItem
    {
#region Constants

        public new const string ItemRecycleId = "PartListItem";

#endregion

#region Protected fields

        protected global::PeldaRia.UI.UILabel selectedLabel;

#endregion

#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();

            selectedLabel = LabelFactory.Design3.Create(contentView.transform, "selectedLabel", 
                LabelStyles.Text20Bold, Colors.Design3.NonContextual.ElectricViolet.Default);
            
            // Wrapping with truncation keeps long text inside the label's box.
            selectedLabel.EnableWordWrapping = true;
            selectedLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;

            // Applies the owned-and-selected rule to the new label straight away.
            UpdateSelected();
        }

        public void SetSelectedLabel(string text)
        {
            selectedLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        protected override void UpdateSelected()
        {
            base.UpdateSelected();

            // The null check lets UpdateSelected run before Initialize has created the label.
            if (selectedLabel != null)
            {
                selectedLabel.Active = owned && IsSelected;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (selectedLabel == null)
            {
                return;
            }
            
            selectedLabel.TrimSize();
            selectedLabel.Top = contentView.Height / 2 - selectedLabel.Height / 2;
            // Centres the label in a 152-wide slot. Example: width 600 and a label 100 wide give
            // right = 600 − (32 + 26) = 542, a centre of 492, which is the middle of the slot from
            // 416 to 568.
            selectedLabel.Right = Width - (32f + (152f - selectedLabel.Width) / 2f);
        }

#endregion
    }
}
