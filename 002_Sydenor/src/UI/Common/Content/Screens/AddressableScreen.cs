/*
 * Shows content for a screen address. Setting a new address cancels any load still running for the
 * old one, updates the object name and analytics data, and asks the attached controller to load
 * containers when the subclass wants them. The controller reports results through two events.
 * First loads go through Set, which shows the error view for a missing, non-composite or faulted
 * container and otherwise calls Populate. Refreshes go straight to Refresh, and subclasses decide
 * whether to load, how to fill the view and when to show the error view.
 */
using System;
using System.Threading;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using PeldaRia.Analytics;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Content.Screens
{
    public abstract class AddressableScreen : BaseScreen, IAddressableScreen,  IScaling<DashboardScaling>
    {
        /// <summary>
        /// Token for loads of the current address; it is replaced on every address change, so
        /// results for an earlier address end as cancelled.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private AddressableScreenController controller;
        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAddressableViewAnalyticsData analyticsData;

        protected abstract bool ShouldLoadContainers();

        protected abstract void Populate(IContentContainer container);

        protected abstract void Refresh(IContentContainer container);

        protected abstract void ShowErrorView(bool show);

        public virtual IScreenAddress Address { get; private set; }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;

        protected override void Awake()
        {
            base.Awake();
            // Wire the controller's events: first loads pass through Set, while refreshes reach
            // Refresh directly, so Refresh must accept the null container the controller sends
            // after a provider error.
            controller = this.AddComponent<AddressableScreenController>();
            controller.ContainersLoaded.AddListener(Set);
            controller.ContainersRefreshed.AddListener(Refresh);
            viewAnalyticDataFactory = Caliburn.Micro.IoC.Get<IViewAnalyticDataFactory>();
        }

        public virtual void SetAddress(IScreenAddress address)
        {
            // The same address keeps the shown content and any load already running.
            if (address.Equals(Address))
            {
                return;
            }

            // Cancel before replacing, so a pending LoadData for the old address ends without
            // raising ContainersLoaded.
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
            cancellationTokenSource = new();
            
            // Clears an error shown for the previous address before anything new loads.
            ShowErrorView(false);

            // Address and analytics data are set before the controller hook, so its crash-handler
            // name and later screen-view analytics use the new address.
            Address = address;
            name = address.ScreenType.ToString();
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(address);

            controller.OnAddressChanged();

            OnAddressChanged();

            // If no load is started, the error view stays hidden and the content is left to the
            // subclass.
            if (ShouldLoadContainers())
            {
                controller.LoadData(cancellationTokenSource.Token);
            }
        }

        protected virtual void OnAddressChanged()
        {
        }

        /// <summary>
        /// Reloads with the screen's token, so an address change cancels this load.
        /// </summary>
        protected void ReloadContainers()
        {
            controller.LoadData(cancellationTokenSource.Token);
        }

        private void Set(IContentContainer container)
        {
            // A null container, which the controller sends when the provider threw, also fails
            // this test and shows the error view.
            if (container is not ICompositeContentContainer compositeContainer)
            {
                ShowErrorView(true);
                return;
            }

            if (compositeContainer.IsFaulted)
            {
                ShowErrorView(true);
                return;
            }

            Populate(container);
        }
    }
}
