/*
 * A toggle button that stands for one filter tag: clicking it flips Selected. Every assignment to
 * Selected, even to the same value, restyles the button, recomputes its size and raises
 * SelectionChanged, which filter groups listen to. FilterButtonExtraCrossView adds a cross icon
 * after the label, which is shown and given extra width only while the button is selected.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Search {
    public class SearchFilterButtonView : SimpleButton {
        public string FilterTag { get; private set; }

        private bool selected;

        /// <summary>
        /// Raising SelectionChanged without comparing old and new values is why group code
        /// unsubscribes before forcing a value.
        /// </summary>
        public bool Selected {
            get { return selected; }
            set {
                selected = value;
                Style();
                SetPreferredSize();
                SelectionChanged?.Invoke(this);
            }
        }

        public Action<SearchFilterButtonView> SelectionChanged;

        public virtual void Set(string text, Sprite icon, string filterTag, bool autoLoadIcon = true) {
            FilterTag = filterTag;
            Text = text;
            // An explicit sprite wins. Unity's bool conversion also treats a destroyed sprite as
            // missing. Otherwise, when autoLoadIcon is true, an icon is loaded by tag, and with no
            // icon the image is hidden.
            Icon = icon ? icon : (autoLoadIcon ? TryGetIcon(filterTag) : null);
            Image.Hidden = Icon == null;
            Style();
        }

        protected override void Initialize() {
            base.Initialize();
            // Each click assigns the inverse of the current value, so it goes through the full
            // setter path.
            Action += () => { Selected = !Selected; };
            Style();
        }

        protected virtual void Style() {
            ButtonFactory.Design3.Style(this, selected ? ButtonStyles.Selectable.On : ButtonStyles.Selectable.Off);
            NeedsLayoutChildren = true;
        }

        private Sprite TryGetIcon(string filterTag) {
            // A null or empty tag loads nothing. Otherwise the icon is a resource named after the
            // tag, and a missing resource gives null.
            if (string.IsNullOrEmpty(filterTag)) {
                return null;
            }

            return Resources.Load<Sprite>($"Images/Design3/Filtering/TagIcons/{filterTag}");
        }
    }

    public class FilterButtonExtraCrossView : SearchFilterButtonView {
        private const float CrossSize = 48;
        private const float CrossSpace = 24;
        private UIImageView close;

        protected override void Initialize() {
            base.Initialize();
            close = UIRect.Create<UIImageView>(transform, "close");
            close.Image.Sprite = Resources.Load<Sprite>("Images/Design3/Filtering/icon-no-circle");
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            Image.Left = LeftInset;
            Label.Left = HasImage ? Image.Right + Space : LeftInset;

            // The cross is hidden whenever the button is not selected, so an unselected chip shows
            // no cross.
            close.Active = Selected;
            Label.TrimWidth();
            if (Selected) {
                close.Width = CrossSize;
                close.Height = CrossSize;
                close.CenterY = label.CenterY;
                close.Left = label.Right + CrossSpace;
            }
        }

        public override void SetPreferredSize() {
            base.SetPreferredSize();
            if (Selected) {
                // Only CrossSize (48) is added to the width. CrossSpace is not.
                Width += CrossSize;
            }

            NeedsLayoutChildren = true;
        }
    }
}
