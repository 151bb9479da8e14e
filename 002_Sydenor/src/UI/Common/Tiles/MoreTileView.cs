/*
 * Shows a "show more" tile: an icon above an uppercase localized label, centred together as one
 * block on a subtle background colour. Initialize creates the two children, Set binds a container
 * and its target address, and LayoutChildren stacks and centres them on each layout pass.
 */
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles
{
    public class MoreTileView : BaseTileView, ISettableTile<ShowMoreTileContainer>
    {
        private const float IconSize = 48;
        private const float TextIconSpacing = 24;

        protected override bool ShowBackground => false;

        protected UIImage icon;
        protected UILabel label;

        public new ShowMoreTileContainer Data
        {
            get => base.Data as ShowMoreTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            DefaultBackgroundColor = Colors.Design3.Background.Subtle;

            icon = UIRect.Create<UIImage>(transform, nameof(icon));
            icon.Sprite = Resources.Load<Sprite>("Images/Design3/Tiles/icon-show_more");
            icon.Size = new Vector2(IconSize, IconSize);

            label = LabelFactory.Design3.Create(transform,
                nameof(label),
                LabelStyles.Text22ExtraBold.With(fontStyle: FontStyles.UpperCase),
                Colors.Design3.Text.Default);
            label.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            icon.CenterX = Width / 2;
            icon.Top = 0;

            // The label may be at most the tile width minus IconSize. Centred, this leaves at
            // least 24 units free on each side.
            label.TrimSize(Width - IconSize);
            label.CenterX = Width / 2;
            label.Top = icon.Bottom + TextIconSpacing;
            
            // The block is laid out from the top first, then moved down by half the leftover
            // height. E.g. with Height 200 and label.Bottom 100 the shift is 50: the icon moves to
            // 50 and the label top moves from 72 to 122.
            var emptySpaceHalf = (Height - label.Bottom) / 2; // vertical centering
            icon.Top += emptySpaceHalf;
            label.Top += emptySpaceHalf;
        }

        public void Set(ShowMoreTileContainer dataContainer, UnitSystem unitSystem)
        {
            // A container without data is ignored, so Data, the detail address and the label keep
            // their earlier values.
            if (dataContainer.Data == null)
            {
                return;
            }

            Data = dataContainer;

            SetDetailPageAddress(dataContainer.Data.TargetAddress);
            label.Text = I18n.Get("MoreTileViewShowMoreLabel");
        }
    }
}
