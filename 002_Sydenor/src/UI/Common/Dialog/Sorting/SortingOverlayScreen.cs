/*
 * Shows a sorting side panel over the current screen and passes the chosen sort settings back to
 * whoever opened it. Initialize creates the SortingPanelView, and that view adds its own
 * SortingPanelController. A caller pushes settings in with SetSort, which goes through the panel's
 * controller. The panel's apply and reset actions both end in OnApply, which forwards the settings
 * through OnSortApply and then closes the overlay. sortingPanelView is only assigned in
 * Initialize, so calling SetSort before that finds it null.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Caliburn.Micro;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Sort;
using PeldaRia.Analytics;
using PeldaRia.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ToggleBar;
using System;
using Sydenor.UI.Common.Dialog.Sorting;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Dialog.Sorting
{
    public class SortingOverlayScreen : OverlayScreenWithNavigation, IAddressableScreen, IScaling<DashboardScaling>, IScaling
    {

        /// <summary>
        /// Fixed panel width. LayoutChildren pins the panel to the right edge at full screen
        /// height.
        /// </summary>
        protected const float DefaultPanelWidth = 736;

        private SortingPanelView sortingPanelView;
        private OverlayScreenController controller;

        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAddressableViewAnalyticsData analyticsData;

        /// <summary>
        /// Called with the final settings when the panel applies or resets, just before the overlay
        /// closes.
        /// </summary>
        public Action<SortSettings> OnSortApply;

        public void SetSort(Backend.Sort.SortSettings sort)
        {
            // The controller stores the settings, rebuilds one button per supported key and
            // refreshes the highlighted state.
            sortingPanelView.Controller.SetSort(sort);
        }

        protected override void Awake()
        {
            base.Awake();

            // Resolved here so that SetAddress can build analytics data whenever an address
            // arrives.
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
            controller = AddComponent<OverlayScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            sortingPanelView = UIRect.Create<SortingPanelView>(transform, nameof(sortingPanelView));
            sortingPanelView.SetTitle(I18n.Get("SortSettingsPanelViewTitle"));
            // When the panel rebuilds its buttons, it asks this screen to rebuild navigation by
            // raising the inherited flag.
            sortingPanelView.NeedsUpdateNavigation = () => NeedsUpdateNavigation = true;
            sortingPanelView.OnClose(Close);
            // Apply and reset in the panel both arrive here through the same delegate.
            sortingPanelView.OnSortApply = OnApply;

            BackgroundColor = Colors.Design3.Background.Overlay;

            CloseOnEscape = true;
        }

        public IScreenAddress Address { get; protected set; }

        public void SetAddress(IScreenAddress address)
        {
            Address = address;
            // Analytics data follows the address, so each new address replaces the previous
            // analytics path.
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(address);

            controller.OnAddressChanged();
        }
        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sortingPanelView.Top = 0;

            // Example: with a screen Width of 1920, the 736-wide panel spans x 1184 to 1920 from
            // top to bottom.
            sortingPanelView.Size = new Vector2(DefaultPanelWidth, Height);
            sortingPanelView.Right = Width;
        }

        protected override void InnerNavigation(UINavigation navigation)
        {
            sortingPanelView.UpdateNavigation(navigation);
        }

        private void OnApply(SortSettings sort)
        {
            // Listeners are invoked before Close, so they receive the settings while the screen is
            // still open.
            OnSortApply?.Invoke(sort);
            Close();
        }
    }
    

    /// <summary>
    /// Holds the panel's current SortSettings and refreshes the sibling SortingPanelView after each
    /// change. SortingPanelView adds this component in its own Awake, so GetComponent finds the
    /// view on the same object.
    /// </summary>
    public class SortingPanelController : ViewController
    {
        public SortSettings Sort { get; private set; }

        private SortingPanelView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<SortingPanelView>();
        }

        public void SetSort(SortSettings sort)
        {
            Sort = sort;

            // Rebuilds the key buttons from the options of the new settings; the refresh then
            // marks the active key and order.
            view.SetButtons(Sort.Options.SupportedSortKeys, SortSettingsOptions.GetSortKeyText);
            view.Refresh();
        }

        public void SetOrderType(SortOrder sortOrder)
        {
            Sort = Sort.With(null, sortOrder);
            view.Refresh();
        }

        /// <summary>
        /// Bound to each key button's click with that button's own key.
        /// </summary>
        public void SelectedOrderType(string sortKey)
        {

            Sort = Sort.With(sortKey);
            view.Refresh();
        }

        public void ResetSort()
        {
            // The view is not refreshed here because the panel's reset handler applies the result
            // at once, and the overlay then closes.
            Sort = Sort.Default;
        }
    }

}
