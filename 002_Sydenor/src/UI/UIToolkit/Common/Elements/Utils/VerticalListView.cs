/*
 * Keeps a pool of item elements that only grows: Rebuild, run whenever Data is assigned, walks the
 * entries, creates elements on demand, rebinds each visible one and hides the surplus instead of
 * removing it. OnItemCreate runs once per pooled element and OnItemBind on every rebuild, which
 * keeps per-element setup apart from per-entry data. Separately, the observed ScrollView's
 * vertical scroller reports each change, and OnLoadMoreTrigger fires while the view is near its
 * end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    /// <summary>
    /// A column with one element per Data entry, made from ItemTemplate and reused when Data is
    /// replaced. Scrolling the observed view to within LoadMoreDistance of its end asks for more.
    /// </summary>
    [UxmlElement]
    public partial class VerticalListView : VisualElement
    {
        public const string UssClassName = "vertical-list-view";
        public const string ItemClassName = "vertical-list-view__item";

        [UxmlAttribute]
        public VisualTreeAsset ItemTemplate { get; set; }

        [UxmlAttribute]
        public float LoadMoreDistance { get; set; } = 200;

        public VisualElement RelativeRoot { get; set; }

        public Action<VisualElement> OnItemCreate { get; set; }

        public Action<VisualElement, object> OnItemBind { get; set; }

        public Action OnLoadMoreTrigger { get; set; }

        /// <summary>
        /// Includes hidden pooled elements, not only the ones showing entries.
        /// </summary>
        public IEnumerable<VisualElement> AllCreatedItems => items;

        public IList Data
        {
            get => data;
            // Rebuilds even when the same list is assigned again, so reassigning refreshes items
            // after the list was changed in place.
            set
            {
                data = value;
                Rebuild();
            }
        }

        public ScrollView ScrollViewToObserve
        {
            get => scrollViewToObserve;
            set
            {
                // Unsubscribes from the previous view first, so only one view at a time can
                // trigger loading.
                if (scrollViewToObserve is not null)
                    scrollViewToObserve.verticalScroller.valueChanged -= OnScrollValueChanged;
                scrollViewToObserve = value;
                if (scrollViewToObserve is not null)
                    scrollViewToObserve.verticalScroller.valueChanged += OnScrollValueChanged;
            }
        }

        private readonly List<VisualElement> items = new List<VisualElement>();
        private IList data;
        private ScrollView scrollViewToObserve;

        public VerticalListView()
        {
            AddToClassList(UssClassName);
            style.flexDirection = FlexDirection.Column;
        }

        private void Rebuild()
        {
            // Null data counts as empty and hides every pooled element.
            var count = data?.Count ?? 0;
            for (var i = 0; i < count; i++)
            {
                // Elements are created one at a time at the end of the pool. For example, a pool
                // of 5 given 6 entries reuses 5 and creates 1, while a pool of 5 given 3 entries
                // rebinds 3 and hides the other 2.
                if (i == items.Count)
                {
                    var created = ItemTemplate != null ? ItemTemplate.Instantiate() : new VisualElement();
                    created.AddToClassList(ItemClassName);
                    Add(created);
                    items.Add(created);
                    OnItemCreate?.Invoke(created);
                }

                items[i].style.display = DisplayStyle.Flex;
                OnItemBind?.Invoke(items[i], data[i]);
            }

            for (var i = count; i < items.Count; i++)
                items[i].style.display = DisplayStyle.None;
        }

        private void OnScrollValueChanged(float value)
        {
            var scroller = scrollViewToObserve.verticalScroller;
            // Fires on every scroll change within range, not just once. With highValue 1000 and
            // LoadMoreDistance 200, every value from 800 up triggers it.
            if (scroller.highValue - value <= LoadMoreDistance)
                OnLoadMoreTrigger?.Invoke();
        }
    }
}
