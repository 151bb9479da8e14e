/*
 * Header row with an uppercase, ellipsized title on the left and an optional item on the right.
 * Set must follow Initialize. It sizes the title to its text, makes the header as tall as the
 * taller of title and item, and reparents the item into the header. With an item, the title and
 * the item are centered vertically. Without one, the title keeps its top alignment.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Search.FilterPanel {
    public class FilterPanelHeaderView : UIRect {
        private UILabel title;
        public UIRect NextToTitleItem { get; private set; }

        /// <summary>
        /// Null when there is no item or when the item has no Button component.
        /// </summary>
        public Button NavigableItem => NextToTitleItem?.GetComponent<Button>();

        protected override void Initialize() {
            base.Initialize();

            title = LabelFactory.Design3.Create(transform, "title", LabelStyles.Uppercase20, Colors.White);
            title.OverflowMode = TextOverflowModes.Ellipsis;
            title.VerticalAlignment = VerticalAlignmentOptions.Top;
        }

        public void Set(string newTitle, UIRect newNextToTitleItem) {
            title.Text = newTitle;
            title.TrimSize();
            NeedsLayoutChildren = true;

            if (newNextToTitleItem == null) {
                // With no item, the header is exactly as tall as the trimmed title.
                Height = title.Height;
                return;
            }

            NextToTitleItem = newNextToTitleItem;
            // Reparenting moves the item out of its previous parent so that the header lays it
            // out.
            NextToTitleItem.Parent = transform;
            Height = Mathf.Max(NextToTitleItem.Height, title.Height);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            title.Left = 0;

            // Without an item the title keeps its own vertical position, and no centering happens.
            if (NextToTitleItem == null) {
                return;
            }

            NextToTitleItem.Right = Width;
            title.CenterY = Height / 2;
            NextToTitleItem.CenterY = Height / 2;
        }
    }
}
