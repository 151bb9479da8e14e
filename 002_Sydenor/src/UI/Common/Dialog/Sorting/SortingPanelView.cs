/*
 * Side panel that holds an ascending/descending toggle, a separator and a vertical stack with one
 * button per sort key. The current SortSettings live in the paired SortingPanelController.
 * SetButtons builds the stack when the controller receives settings, and Refresh restyles the
 * toggle and buttons from the controller's state after every change. Apply and reset both report
 * Controller.Sort through OnSortApply. UpdateNavigation links close, toggle, key buttons and the
 * control buttons into one vertical chain.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend;
using Sydenor.Backend.Sort;
using PeldaRia.Utils;
using PeldaRia.UI.ToggleBar;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Views;
using UnityEngine;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Dialog.Sorting;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Dialog.Sorting
{
    public class SortingPanelView : SidePanelView
    {       
        /// <summary>
        /// Keyed by sort key. SetButtons replaces the whole dictionary, and Refresh and navigation
        /// read it.
        /// </summary>
        private readonly Dictionary<string, SimpleButton> orderTypeButtons = new Dictionary<string, SimpleButton>();
        public SortingPanelController Controller;

        protected UIRect buttonsRect;
        private VerticalLayoutGroup layout;
        private UIView toggleSeparator;

        public Action<SortSettings> OnSortApply;

        public UIToggleBar OrderToggleBar { get; protected set; }
        
        protected override void Awake()
        {
            base.Awake();

            // Added in Awake so the controller exists before any SetSort call; the controller
            // finds this view in its own Awake.
            Controller = AddComponent<SortingPanelController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Index 0 is ascending and index 1 is descending. Refresh and OnSortOrderToggle both
            // depend on this order.
            OrderToggleBar = ToggleBarFactory.Design3.Create(ContentTransform, nameof(OrderToggleBar),
                                                             OnSortOrderToggle,
                                                             ("Images/Design3/MainScreen/Search/icon-ascending", I18n.Get("SorzaldeNoscending")),
                                                             ("Images/Design3/MainScreen/Search/icon-descending", I18n.Get("SortOrderDescending")));

            toggleSeparator = CreateSeparator(ContentTransform, SeparatorAnchor.None);

            buttonsRect = UIRect.Create<UIRect>(ContentTransform, nameof(buttonsRect));
            // The layout group controls child widths but leaves their heights alone, with zero
            // spacing.
            SetVerticalLayout(buttonsRect);
            
            SetButtonTexts(I18n.Get("ApplyButton"), I18n.Get("ResetButton"));
        }
        
        /// <summary>
        /// Maps a sort key to an icon resource path. "duration", "difficulty", "latest" and any
        /// unlisted key give null. For example, "rating" gives the rating icon path.
        /// </summary>
        public static string GetButtonIcon(string sortKey)
        {
            return sortKey switch {
                "duration" => null,
                "difficulty" => null,
                "latest" => null,
                "rating" => "Images/Design3/MainScreen/Search/icon-rating",
                "distance" => "Images/Design3/MainScreen/Search/icon-distance",
                "eta" => "Images/Design3/MainScreen/Search/icon-time",
                "elevation" => "Images/Design3/MainScreen/Search/icon-elevation",
                "onlineRiders" => "Images/Design3/MainScreen/Search/icon-riders",
                "name" => "Images/Design3/MainScreen/Search/icon-name",
                "published_at" => "Images/Design3/MainScreen/Search/icon-event",
                _ => null
            };
        }

        public void SetButtons(IReadOnlyList<string> keys, Func<string, string> translationFunc)
        {
            // Old button objects are destroyed before the dictionary is cleared, so repeated
            // SetSort calls do not pile up stale buttons.
            foreach (var button in orderTypeButtons)
            {
                UnityEngine.Object.Destroy(button.Value.gameObject);
            }
            orderTypeButtons.Clear();

            foreach (var key in keys)
            {
                // An ArgumentOutOfRangeException for one key is logged, and only that key's button
                // is skipped; the remaining keys are still built. Keys must be distinct because
                // Dictionary.Add throws on a duplicate.
                try
                {
                    var sortText = translationFunc(key);
                    var sortIcon = GetButtonIcon(key);

                    // foreach gives each iteration its own key variable, so each click handler
                    // selects the key of its own button.
                    var button = ButtonFactory.Design3.Create(buttonsRect.transform, $"OrderButton-{key}",
                                                              ButtonStyles.SortSettings.Inactive, sortText,
                                                              UnityEngine.Resources.Load<Sprite>(sortIcon), true,
                                                              () => Controller.SelectedOrderType(key));

                    orderTypeButtons.Add(key, button);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    log.Error(e.Message);
                }
            }

            // The set of buttons has changed, so both layout and navigation nodes must be rebuilt.
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation?.Invoke();
        }

        public void Refresh()
        {
            var sort = Controller.Sort;

            // Any order other than Ascending shows as the descending segment.
            OrderToggleBar.SelectedIndex = sort.SortOrder == SortOrder.Ascending ? 0 : 1;

            orderTypeButtons.ForEach(button =>
            {
                // Only the button whose key equals the current SortKey gets the active style. If
                // the key has no button, all buttons stay inactive.
                var orderTypeStyle = button.Key == sort.SortKey ? ButtonStyles.SortSettings.Active : ButtonStyles.SortSettings.Inactive;
                ButtonFactory.Design3.Style(button.Value, orderTypeStyle);
            });
        }

        protected override void OnResetButton()
        {
            // Reset applies at once with the default settings rather than waiting for the apply
            // button.
            Controller.ResetSort();
            OnSortApply?.Invoke(Controller.Sort);
        }

        protected override void OnActionButton()
        {
            OnSortApply?.Invoke(Controller.Sort);
        }

        private void OnSortOrderToggle(int value)
        {
            // Index 0 means ascending; any other index is treated as descending.
            var ascending = value == 0;

            var sortOrder = ascending ? SortOrder.Ascending : SortOrder.Descending;

            Controller.SetOrderType(sortOrder);
        }
        
        private void SetVerticalLayout(UIRect rect)
        {
            layout = rect.AddComponent<VerticalLayoutGroup>();
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.spacing = 0;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The toggle bar is inset 40 on each side. Example: a panel Width of 736 gives a
            // toggle 656 wide starting at x 40.
            OrderToggleBar.Width = Width - 80f;
            OrderToggleBar.Left = 40f;
            OrderToggleBar.Top = 40f;

            toggleSeparator.Top = OrderToggleBar.Bottom + 40f;

            buttonsRect.Top = toggleSeparator.Bottom;
            buttonsRect.Width = Width;
            buttonsRect.Left = 0;

            // The button stack starts at the separator's bottom, so the scrollable height is that
            // offset plus the stack height.
            ScrollViewContentHeight = toggleSeparator.Bottom + GetGroupHeight();
        }
        
        protected float GetGroupHeight()
        {
            // layout is only assigned in Initialize, so this must not run before it. Its spacing
            // is 0, as set in SetVerticalLayout.
            return GetGroupHeight<SimpleButton>(orderTypeButtons.Values, layout.spacing);
        }

        protected List<Node> GetNodes(UINavigation navigation)
        {
            // Each key button's component becomes a navigation node. The list order is the
            // vertical order that UpdateNavigation chains.
            return orderTypeButtons.Values.Select(item => navigation.Add(item.ButtonComponent)).ToList();
        }
        
        public override void UpdateNavigation(UINavigation navigation)
        {
            // global navigation nodes

            var closeNode = GetCloseNode(navigation);
            // The toggle bar sits between the close node and the key buttons in the chain.
            var orderToggleBarNode = navigation.Add(OrderToggleBar.SelectableComponent);
            var nodes = GetNodes(navigation);
            var (cancelButtonNode, saveButtonNode) = ControlButtonsNavigation(navigation);

            // top to bottom vertical navigation chain

            closeNode.Down(orderToggleBarNode);

            // The vertical chain goes close, toggle bar, each sort key button in order, then
            // cancel. Save and cancel both link up to the last button, or to the toggle bar when
            // there are no buttons.
            if (nodes.Count == 0)
            {
                orderToggleBarNode.Up(closeNode).Down(cancelButtonNode);
                saveButtonNode.Up(orderToggleBarNode);
                cancelButtonNode.Up(orderToggleBarNode);
                return;
            }
            orderToggleBarNode.Up(closeNode).Down(nodes.First());
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                // Example with three buttons: nodes[0] goes up to the toggle bar and down to
                // nodes[1], and nodes[1] goes up to nodes[0] and down to nodes[2]. The loop stops
                // before the last node, which the next line handles.
                nodes[i].Up(i > 0 ? nodes[i - 1] : orderToggleBarNode).Down(nodes[i + 1]);
            }
            // With a single button, Count - 2 would be -1, so the toggle bar is used as its upward
            // neighbour instead.
            nodes.Last().Up(nodes.Count > 1 ? nodes[nodes.Count - 2] : orderToggleBarNode).Down(cancelButtonNode);

            saveButtonNode.Up(nodes.Last());
            cancelButtonNode.Up(nodes.Last());
        }
    }
}
