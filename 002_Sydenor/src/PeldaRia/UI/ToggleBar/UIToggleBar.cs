/*
 * Builds a segmented selector whose items are created as child views and kept in creation order.
 * The private Add method creates each item, hooks its click to set SelectedIndex to that item's
 * index and selects the first item automatically. SelectedIndex is the single place where
 * selection changes: it marks exactly one item Selected and raises OnValueChanged. LayoutChildren
 * splits the bar's width evenly across the items, while SetPreferredWidth sizes the bar from the
 * items' own preferred widths. Each item shows its Foreground only while selected and forwards its
 * Button clicks to its Clicked action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// A row of items of which one is selected; clicking an item selects it. Items sit within Inset of
    /// the ends and InnerOffset of the edges, Space apart.
    /// </summary>
    public class UIToggleBar : UIView
    {
        private readonly List<UIToggleBarItem> items = new List<UIToggleBarItem>();
        private Selectable selectable;
        /// <summary>
        /// Minus one means no item is selected, which is the state before the first item is added
        /// and after RemoveAllItems.
        /// </summary>
        private int selectedIndex = -1;

        public UnityEvent<UIToggleBarItem> OnItemAdded { get; } = new UnityEvent<UIToggleBarItem>();

        /// <summary>
        /// Called with the index of the newly selected item.
        /// </summary>
        public UnityEvent<int> OnValueChanged { get; } = new UnityEvent<int>();

        /// <summary>
        /// Found on the game object or added on first read, then cached.
        /// </summary>
        public Selectable SelectableComponent => selectable != null ? selectable : selectable = GetComponent<Selectable>() ?? gameObject.AddComponent<Selectable>();

        public float Inset { get; set; } = 20;

        public float Space { get; set; }

        public Vector2 InnerOffset { get; set; }

        public int ItemCount => items.Count;

        public UIToggleBarItem GetItem(int index) => items[index];

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // Ignores repeats and any index outside minus one to ItemCount minus one, so the
                // event fires only on a real change; minus one deselects every item.
                if (value == selectedIndex || value < -1 || value >= items.Count)
                {
                    return;
                }
                selectedIndex = value;
                for (var i = 0; i < items.Count; i++)
                {
                    // Exactly one item ends up selected, or none for minus one.
                    items[i].Selected = i == value;
                }
                OnValueChanged.Invoke(value);
            }
        }

        public void AddTextItems(params string[] texts)
        {
            foreach (var text in texts)
            {
                var item = Add<UIToggleBarTextItem>();
                item.Label.Text = text;
            }
        }

        /// <summary>
        /// Items of an icon (a sprite's resource path) and a text.
        /// </summary>
        public void AddImageTextItems(params (string IconPath, string Text)[] itemData)
        {
            foreach (var (iconPath, text) in itemData)
            {
                var item = Add<UIToggleBarImageTextItem>();
                item.ImageLabel.Sprite = Resources.Load<Sprite>(iconPath);
                item.ImageLabel.Text = text;
            }
        }

        /// <summary>
        /// An item of an icon and a text.
        /// </summary>
        public void AddLabeledTemplateItem(Sprite sprite, string text)
        {
            var item = Add<UIToggleBarImageTextItem>();
            item.ImageLabel.Sprite = sprite;
            item.ImageLabel.Text = text;
        }

        /// <summary>
        /// Destroys every item and leaves none selected.
        /// </summary>
        public void RemoveAllItems()
        {
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
            // Reset directly on the field, so OnValueChanged is not raised for this clearing.
            selectedIndex = -1;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// As wide as the items' content, with the insets.
        /// </summary>
        public void SetPreferredWidth()
        {
            // Sums the outer insets, the gaps and every item's preferred width, for example Inset
            // 20, Space 5 and three items 40, 50 and 60 wide give 40 + 10 + 150 = 200.
            var width = 2 * Inset + Space * Mathf.Max(0, items.Count - 1);
            foreach (var item in items)
            {
                width += item.GetPreferredWidth();
            }
            Width = width;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (items.Count == 0)
            {
                return;
            }
            // Shares what is left after the side offsets and gaps equally, for example Width 300,
            // InnerOffset.x 10, Space 5 and three items give (300 - 20 - 10) / 3 = 90, placed at x
            // 10, 105 and 200.
            var itemWidth = (Width - 2 * InnerOffset.x - Space * (items.Count - 1)) / items.Count;
            for (var i = 0; i < items.Count; i++)
            {
                items[i].Position = new Vector2(InnerOffset.x + i * (itemWidth + Space), InnerOffset.y);
                items[i].Size = new Vector2(itemWidth, Height - 2 * InnerOffset.y);
            }
        }

        private T Add<T>() where T : UIToggleBarItem
        {
            // The game object's name carries the item's type and its index at creation.
            var item = Create<T>(transform, typeof(T).Name + items.Count);
            var index = items.Count;
            items.Add(item);
            // The index is captured when the item is added, so clicks stay tied to that slot;
            // RemoveAllItems clears the list, so new items start again from zero.
            item.Clicked = () => SelectedIndex = index;
            OnItemAdded.Invoke(item);
            // The first item added to an empty bar is selected at once and raises OnValueChanged
            // with 0, after OnItemAdded has run.
            if (selectedIndex < 0)
            {
                SelectedIndex = 0;
            }
            NeedsLayoutChildren = true;
            return item;
        }
    }

    /// <summary>
    /// An item of a toggle bar: its Foreground shows while it is selected, over its Background.
    /// </summary>
    public class UIToggleBarItem : UIView
    {
        private UIView background;
        private UIView foreground;
        private bool selected;

        public UIView Background => background != null ? background : background = Create<UIView>(transform, "background");

        public UIView Foreground => foreground != null ? foreground : foreground = Create<UIView>(transform, "foreground");

        public UnityAction Clicked { get; set; }

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                // Showing or hiding Foreground is the only visual change selection makes here.
                Foreground.Active = value;
            }
        }

        public bool IsOn
        {
            get => Selected;
            set
            {
                // Setting true on an unselected item acts like a click and lets the bar select it;
                // setting false does nothing, since deselection comes only from selecting another
                // item.
                if (value && !selected)
                {
                    Clicked?.Invoke();
                }
            }
        }

        public virtual float GetPreferredWidth() => Width;

        protected override void Initialize()
        {
            base.Initialize();
            // Puts the background behind every other child so the foreground and labels draw over
            // it.
            Background.SetAsFirstSibling();
            Foreground.Active = false;
            // Clicks reach the bar through Clicked, which Add assigns after the item is created.
            gameObject.AddComponent<Button>().onClick.AddListener(() => Clicked?.Invoke());
            RaycastTarget = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Background.Size = Size;
            Foreground.Size = Size;
        }
    }

    public class UIToggleBarTextItem : UIToggleBarItem
    {
        private UILabel label;

        public UILabel Label => label != null ? label : label = Create<UILabel>(transform, "label");

        /// <summary>
        /// The label's trimmed text width, without the item's own background size.
        /// </summary>
        public override float GetPreferredWidth() => Label.GetTrimmedSize().x;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Shrinks the label to its text and centres it in the item.
            Label.TrimSize();
            Label.Center = Size / 2;
        }
    }

    public class UIToggleBarImageTextItem : UIToggleBarItem
    {
        private UIImageLabel imageLabel;

        public UIImageLabel ImageLabel => imageLabel != null ? imageLabel : imageLabel = Create<UIImageLabel>(transform, "imageLabel");

        public override float GetPreferredWidth()
        {
            // Trims the image label's width before reading it, so asking for the preferred width
            // also resizes the image label.
            ImageLabel.TrimWidth();
            return ImageLabel.Width;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            ImageLabel.Size = Size;
        }
    }
}
