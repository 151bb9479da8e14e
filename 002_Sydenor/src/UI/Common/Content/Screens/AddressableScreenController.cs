/*
 * Loads the content container for its screen's address and hands the result back through
 * ContainersLoaded for first loads or ContainersRefreshed for refreshes. First loads run with the
 * token the screen supplies. Refreshes start when a ContainerUpdatedMessage matches the address
 * and use this controller's own token, which OnAddressChanged cancels and replaces. Loads run
 * unawaited: a provider error is logged and still reported with a null container, and a cancelled
 * load reports nothing. The component expects an AddressableScreen on the same object and reads it
 * in Awake.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Threading;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Content.Screens
{
    public class AddressableScreenController : AppScreenController, IHandle<ContainerUpdatedMessage>
    {
        public UnityEvent<IContentContainer> ContainersLoaded = new();
        public UnityEvent<IContentContainer> ContainersRefreshed = new();
        private AddressableScreen screen;
        private IContentProvider contentProvider;
        private CancellationTokenSource refreshCancellation = new();

        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<AddressableScreen>();
            contentProvider = IoC.Get<IContentProvider>();
        }

        /// <summary>
        /// Results can arrive after the object is gone, since loads finish in the background; a
        /// destroyed controller drops them.
        /// </summary>
        private void OnContainersChanged(IContentContainer container, bool refresh)
        {
            if (IsDestroyed)
            {
                return;
            }

            if (refresh)
            {
                ContainersRefreshed.Invoke(container);
            }
            else
            {
                ContainersLoaded.Invoke(container);
            }
        }

        public void LoadData(CancellationToken ct = default)
        {
            // Not awaited, so the outcome arrives only through the two events.
            LoadDataAsync(false, false, ct).AsyncCall();
        }

        private async Task LoadDataAsync(bool onRefresh, bool skipCache = false, CancellationToken ct = default)
        {
            // Stays null when the provider throws ContentProviderException, so listeners get a
            // null container rather than no call.
            IContentContainer container = null;
            try
            {
                // skipCache goes only into the address; the call's own forceLoad is always false.
                container = await contentProvider.GetContentContainerAsync(screen.Address.WithCacheOmit(skipCache), forceLoad: false, ct);
            }
            catch (ContentProviderException e)
            {
                log.Error(e);
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation from either token ends here with no event, leaving the screen as it
                // was.
                return;
            }

            OnContainersChanged(container, onRefresh);
        }

        public void OnAddressChanged()
        {
            // A refresh started for the old address must not fill the screen with its content.
            refreshCancellation.Cancel();
            refreshCancellation = new();

            // The crash-handler screen name is updated only when this screen is active and
            // topmost.
            if (isActiveAndEnabled && screen.IsOnTop)
            {
                SetCrashHandlerScreenName();
            }
        }

        protected override void SendScreenViewAnalytics()
        {
            uiAnalyticsManager.SendScreenView(screen.AnalyticPath);
        }

        private void SetCrashHandlerScreenName()
        {
            // Address is null until the screen's first SetAddress.
            if (screen.Address == null)
            {
                return;
            }

            SetCrashHandlerScreenName(screen.Address.ToString());
        }

        void IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            // Matching uses this comparer instead of the address's own Equals; messages it does
            // not judge equal are ignored.
            if (!ContentContainerAddress.CommonExcludedParametersComparer.Equals(message.Address, screen.Address))
            {
                return;
            }

            if (log.IsDebugEnabled && AppConfig.DebugLog.DebugContentProviders)
            {
                log.Debug("Updating {What} of address {Addr}", GetType().Name, screen.Address);
            }

            // A refresh skips the cache and is cancelled when the address changes.
            LoadDataAsync(true, skipCache: true, refreshCancellation.Token).AsyncCall();
        }
    }
}
