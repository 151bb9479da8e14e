/*
 * Base for a row of filter buttons parented under ButtonParent. Subclasses build or restyle their
 * buttons in UpdateButtons through AddButton, which creates the view, applies its first selection,
 * forwards its later SelectionChanged events to ButtonChecked and attaches analytics.
 * ForceSetButton lets a subclass change selection without that forwarding, so syncing from filter
 * state does not look like a user click.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.UI.Sys.RemoteAnalytics;
using UnityEngine;

namespace Sydenor.UI.Common.Search {
    public abstract class FilterBarButtonGroup {
        public abstract void UpdateButtons(Backend.Search.ISearchFilterData filterState, bool showOnlyCheckedTags);

        public Action<SearchFilterButtonView> ButtonChecked { set; get; }

        public Transform ButtonParent { get; set; }

        protected string Slug { get; set; }

        public Action ButtonsRefreshed { get; set; }


        protected SearchFilterButtonView AddButton(string name, string text, string icon, string slug) {
            var button = AddButton<FilterButtonExtraCrossView>(name);
            // A null or empty icon path passes a null sprite, and SearchFilterButtonView.Set then
            // tries to load an icon named after the slug.
            button.Set(text, string.IsNullOrEmpty(icon) ? null : Resources.Load<Sprite>(icon), slug);
            return button;
        }


        protected T AddButton<T>(string name, bool selected = false) where T : SearchFilterButtonView {
            // ButtonParent must be assigned before the first AddButton, because every button is
            // created under it.
            var button = UIRect.Create<T>(ButtonParent, name);
            // The Selected setter raises SelectionChanged, so setting it before subscribing keeps
            // the initial value from reaching ButtonChecked.
            button.Selected = selected;
            button.SelectionChanged += OnButtonClicked;

            button.AddAddressableFilterButtonAnalytics();
            return button;
        }

        private void OnButtonClicked(SearchFilterButtonView button) {
            ButtonChecked?.Invoke(button);
        }

        public abstract IReadOnlyList<SearchFilterButtonView> Buttons { get; }

        protected void ForceSetButton(bool selected, params SearchFilterButtonView[] buttons) {
            foreach (var button in buttons) {
                // Unsubscribing around the assignment stops the setter's SelectionChanged from
                // reaching ButtonChecked. Resubscribing restores forwarding for later clicks.
                button.SelectionChanged -= OnButtonClicked;
                button.Selected = selected;
                button.SelectionChanged += OnButtonClicked;
            }
        }
    }
}
