/*
 * Builds a dropdown from a button and a lazily made, hidden child view of item buttons. Clicking
 * the button toggles that view, and clicking an item sets SelectedIndex and hides it. Changing
 * SelectedIndex copies the item's text onto the button and raises OnValueChanged. LayoutChildren
 * places the list just below the button, one ItemHeight per item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.Dropdown
{
    /// <summary>
    /// A button showing the selected item; clicking it opens the list of items below it, and clicking
    /// an item selects it and closes the list.
    /// </summary>
    public class UIDropdown : UIButton
    {
        private readonly List<UIDropdownItem> items = new List<UIDropdownItem>();
        private UIView itemsView;
        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        private int selectedIndex = -1;

        public UnityEvent<UIDropdownItem> OnItemAdded { get; } = new UnityEvent<UIDropdownItem>();

        /// <summary>
        /// Called with the index of the newly selected item.
        /// </summary>
        public UnityEvent<int> OnValueChanged { get; } = new UnityEvent<int>();

        /// <summary>
        /// Created on first use, inactive, as a child named items.
        /// </summary>
        public UIView ItemsView => itemsView != null ? itemsView : itemsView = CreateItemsView();

        public float ItemHeight { get; set; } = 30;

        public int ItemCount => items.Count;

        public UIDropdownItem GetItem(int index) => items[index];

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // Out-of-range values and the current index are ignored, so OnValueChanged fires
                // only on a real change; e.g. with 3 items, setting 3 or -2 does nothing.
                if (value < -1 || value >= items.Count || value == selectedIndex)
                {
                    return;
                }
                selectedIndex = value;
                // -1 clears the button text.
                Text = value < 0 ? string.Empty : items[value].Text;
                OnValueChanged.Invoke(value);
            }
        }

        public UIDropdownItem AddItem(string text)
        {
            var item = Create<UIDropdownItem>(ItemsView.transform, "item" + items.Count);
            // Captured per item, so the click handler selects this item's own index rather than
            // the count at click time.
            var index = items.Count;
            items.Add(item);
            item.Text = text;
            item.OnClick.AddListener(() =>
            {
                SelectedIndex = index;
                // The list closes after a choice.
                ItemsView.Active = false;
            });
            OnItemAdded.Invoke(item);
            NeedsLayoutChildren = true;
            return item;
        }

        /// <summary>
        /// Replaces the items; the selection is cleared.
        /// </summary>
        public void SetItems(IEnumerable<string> texts)
        {
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
            // Set on the field, not the property, so clearing does not raise OnValueChanged.
            selectedIndex = -1;
            foreach (var text in texts ?? Enumerable.Empty<string>())
            {
                AddItem(text);
            }
        }

        public override void SetPreferredWidth()
        {
            // An empty list counts as width 0, since Max over no items would throw.
            var widest = items.Count == 0 ? 0 : items.Max(i => i.Label.GetTrimmedSize().x);
            // Example: insets of 10 and 10, a widest label of 80, an image of 16 and Space 4 give
            // 120, which is then clamped between MinWidth and MaxWidth.
            Width = Mathf.Clamp(LeftInset + widest + RightInset + (HasImage ? Image.Width + Space : 0), MinWidth, MaxWidth);
        }

        protected override void Initialize()
        {
            base.Initialize();
            OnClick.AddListener(() => ItemsView.Active = !ItemsView.Active);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (HasImage)
            {
                Image.Right = Width - RightInset;
                Image.CenterY = Height / 2;
            }
            // Starts at y = Height, the button's bottom edge. It is Width wide and ItemHeight per
            // item tall, e.g. 3 items at 30 give 90.
            ItemsView.Position = new Vector2(0, Height);
            ItemsView.Size = new Vector2(Width, ItemHeight * items.Count);
            for (var i = 0; i < items.Count; i++)
            {
                items[i].Position = new Vector2(0, i * ItemHeight);
                items[i].Size = new Vector2(Width, ItemHeight);
            }
        }

        private UIView CreateItemsView()
        {
            var view = Create<UIView>(transform, "items");
            view.Active = false;
            return view;
        }
    }

    /// <summary>
    /// One item of a dropdown's list.
    /// </summary>
    public class UIDropdownItem : UIButton
    {
        public UnityEngine.UI.Button ToggleComponent => ButtonComponent;
    }
}
