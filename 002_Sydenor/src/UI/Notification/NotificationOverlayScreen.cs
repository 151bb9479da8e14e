/*
 * Screen for the notification side panel. During Initialize it adds a NotificationController to
 * itself and connects the panel's paging, retry, data and navigation hooks to it. The controller's
 * callbacks update the panel in return. SetAddress accepts only a notification address and
 * refreshes the analytics data for it.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.SidePanelScreen;

namespace Sydenor.UI.Notification
{
    public class NotificationOverlayScreen : SidePanelOverlayScreen<RecyclingListSidePanelView>, Common.Content.Screens.IAddressableScreen
    {
        /// <summary>
        /// Page size the panel uses when it asks for more rows through RequestMore.
        /// </summary>
        private const int DefaultLoadMoreRows = 20;
        private NotificationController notificationController;
        public IScreenAddress Address { get; private set; }

        public void SetAddress(IScreenAddress address)
        {
            // Any other address type throws ArgumentOutOfRangeException.
            if (address is not NotificationOverlayScreenAddress)
            {
                throw new ArgumentOutOfRangeException(nameof(address), "For " + GetType().Name + " is expected address of NotificationOverlayScreenAddress");
            }

            Address = address;
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);
            controller.OnAddressChanged();
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The controller must exist before the wiring below reads its DataSource.
            notificationController = this.AddComponent<NotificationController>();

            PanelView.SetTitle(I18n.Get("NotificationsPanelTitle"));
            PanelView.SetEmptyView(I18n.Get("EmptyNotificationsCenterTitle"), I18n.Get("EmptyNotificationsCenterDescription"), "Images/Design3/Notification/empty-notifications");

            notificationController.NewNotifications = () => PanelView.UpdateItems();
            notificationController.ClearPanelView = () => PanelView.ForceClear();
            notificationController.LoadingError = () =>
            {
                // A load error can arrive after the panel has been destroyed, so the error view is
                // shown only while the panel still exists.
                if (PanelView.IsDestroyed() == false)
                {
                    PanelView.ShowErrorView();
                }
            };
            PanelView.RetryLoading = () => notificationController.RetryLastRequest();

            PanelView.DataSource = notificationController.DataSource;
            // Both the data source rows and the panel only set the screen's NeedsUpdateNavigation
            // flag.
            notificationController.DataSource.NeedsUpdateNavigation = () => NeedsUpdateNavigation = true;
            PanelView.RequestMore = (offset, limit) => notificationController.LoadMore(offset, limit);
            PanelView.NeedsUpdateNavigation = () => NeedsUpdateNavigation = true;

            PanelView.LoadMoreRows = DefaultLoadMoreRows;
        }
    }
}
