/*
 * Swaps a search filter button's icon for a close icon while the button is selected, and restores
 * the icon given to Set otherwise. A null icon falls back to an add-circle sprite.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Search {
    public class FilterButtonReplaceCrossView : SearchFilterButtonView {
        private Sprite iconSprite;
        private Sprite closeSprite;

        protected override void Initialize() {
            base.Initialize();
            closeSprite = Resources.Load<Sprite>("Images/Design3/Filtering/icon-no-circle");
        }

        public override void Set(string text, Sprite icon, string filterTag, bool autoLoadIcon = true) {
            if (icon is null) {
                icon = Resources.Load<Sprite>("Images/Design3/Filtering/icon-add-circle");
            }
            base.Set(text, icon, filterTag, autoLoadIcon);
            iconSprite = icon;
        }

        protected override void LayoutChildren() {
            // This runs before the base layout so that the base pass works with the sprite just
            // chosen.
            Icon = Selected ? closeSprite : iconSprite;
            base.LayoutChildren();
        }
    }
}
