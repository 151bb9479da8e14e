/*
 * A row that shows a muted name label in its left half and a value view in its right half. Set
 * either adopts a view made by the caller or builds an image label from text plus an icon URL or
 * sprite. Either way it flags the layout. LayoutChildren gives each half the full height. It trims
 * text values to the half width and places the value at the name label's right edge, with the same
 * size.
 */
using PeldaRia.UI;
using TMPro;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using HorizontalAlignment = PeldaRia.UI.HorizontalAlignment;

namespace Sydenor.UI.Common.Formatting.Views
{
    public class ValueNamePairView : UIRect
    {
        private UILabel nameLabel;
        private UIRect valueLabel;

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Design3.Create(transform, "nameLabel", LabelStyles.Text24,
                Colors.Design3.Text.Muted);
            nameLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Design3.Text.Muted;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            nameLabel.Height = Height;
            nameLabel.Width = Width * .5f;

            // The value view is laid out only once Set has supplied one.
            if (valueLabel == null)
                return;

            if (valueLabel is UILabel uiLabel)
            {
                uiLabel.TrimSize(nameLabel.Width);
            }
            else if(valueLabel is UIImageLabel)
            {
                var imageLabel = valueLabel as UIImageLabel;
                // The label inside an image label starts past the icon, so its left offset is
                // subtracted. For example, a half width of 300 with an offset of 40 trims to 260.
                imageLabel.Label.TrimSize(nameLabel.Width - imageLabel.Label.Left);
            }
            
            
            valueLabel.Top = 0;
            valueLabel.Left = nameLabel.Right;
            valueLabel.Size = nameLabel.Size;
        }

        public void Set(string valueName, UIRect value)
        {
            // The game object is renamed after the value name as well.
            name = nameLabel.Text = valueName;
            valueLabel = value;
            // The caller's view is re-parented into this row. It then belongs to this row's
            // hierarchy.
            value.Parent = transform;
            NeedsLayoutChildren = true;
        }

        public void Set(string valueName, string value, string iconUrl = null)
        {
            name = nameLabel.Text = valueName;
            valueLabel = LabelFactory.Design3.CreateImageLabel(transform, "nameLabel", 
                LabelStyles.Text24Bold, Colors.Design3.Text.Default, 
                value, iconUrl);
            
            ((UIImageLabel)valueLabel).HorizontalAlignment = HorizontalAlignment.Left;
            NeedsLayoutChildren = true;
        }

        public void Set(string valueName, string value, Sprite iconSprite = null)
        {
            name = nameLabel.Text = valueName;
            valueLabel = LabelFactory.Design3.CreateImageLabel(transform, "nameLabel", 
                LabelStyles.Text24Bold, Colors.Design3.Text.Default, 
                value, iconSprite);
            
            ((UIImageLabel)valueLabel).HorizontalAlignment = HorizontalAlignment.Left;
            NeedsLayoutChildren = true;
        }
    }
}
