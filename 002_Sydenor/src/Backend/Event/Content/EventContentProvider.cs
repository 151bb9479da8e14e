/*
 * Builds the event screens of the app from address-keyed content containers, and keeps them
 * current when event data changes. During setup, SetSupportedContent pairs each dashboard,
 * swim-lane-detail and detail-page address with an async factory, and pairs each swim lane detail
 * with a paging handler. Every factory asks IEventManager for data and wraps it in view models or
 * swim lane tiles. Most factories fetch only when their preload flag is true and otherwise build
 * an empty container. Page factories put their child containers together through
 * GetContentContainerAsync. The three IHandle implementations turn refresh messages into container
 * update messages for the addresses they affect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Requests;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Event.Invitation.Content;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Messages;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using PeldaRia.UI.Util;

namespace Sydenor.Backend.Event.Content
{
    /// <summary>
    /// Serves event content to the dashboard, detail and swim lane screens, and handles three event
    /// messages by republishing them as container updates.
    /// </summary>
    public class EventContentProvider : SubContentProvider,
        IHandle<EventDetailRefreshedMessage>,
        IHandle<EventGroupRefreshedMessage>,
        IHandle<EventInvitationUpdatedMessage>
    {
        /// <summary>
        /// The only data source here: every list, detail and paging call goes through this manager.
        /// </summary>
        private readonly IEventManager eventManager;

        public EventContentProvider(IEventManager eventManager)
        {
            this.eventManager = eventManager;
        }

        #region Override Methods

        /// <summary>
        /// Runs five grouped registration methods, each covering the addresses of one screen area.
        /// </summary>
        protected override void SetSupportedContent()
        {
            SetEventTabSupportedContent();
            SetEventTabSwimLanesDetailsSupportedContent();
            SetEventDetailSupportedContent();
            SetEventInvitationDetailSupportedContent();
            SetHomeTabSupportedContent();
        }

        #endregion

        #region Event Tab

        /// <summary>
        /// Registers the Event tab dashboard page, its five swim lanes and the create tile, plus
        /// paging handlers for the five swim lane detail lists.
        /// </summary>
        private void SetEventTabSupportedContent()
        {
            // The page factory ignores the preload flag and always builds the full composite in
            // CreateDashboardEventTabContentContainer.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.Page,
                async (addr, _, ct) =>
                {
                    return await CreateDashboardEventTabContentContainer(addr, ct);
                }
            );

            // The only large-style lane, with an empty title. When preloading, it fetches with
            // both the show-more tile and the recommended tag turned on; otherwise CreateSwimLane
            // gets null data along with preload false.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.SydenorEventsSwimlane,
                async (addr, preload, ct) =>
                {
                    var @event = preload
                        ? await GetEventsAsync(addr, GetEventsContentType.SYDENOR, true, true, ct)
                        : null;

                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        string.Empty,
                        null,
                        SwimLanePresentationStyle.Large,
                        @event,
                        preload
                    );
                }
            );

            // Invitations come from a separate manager call with no content type, so this lane
            // cannot use GetEventsAsync.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.EventInvitationsSwimlane,
                async (addr, preload, ct) =>
                {
                    string title = I18n.Get("EventSwimLineInvitationsTitle");
                    var eventInvitations = preload
                        ? await GetEventInvitationsAsync(addr, true, ct)
                        : null;

                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        title,
                        null,
                        SwimLanePresentationStyle.Medium,
                        eventInvitations,
                        preload
                    );
                }
            );

            // The address name says "User" while the content type is JOINED. The refresh handler
            // below uses the same pairing, so both must change together.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.UserEventsSwimlane,
                async (addr, preload, ct) =>
                {
                    string title = I18n.Get("EventSwimLineJoinedEventsTitle");
                    var @event = preload
                        ? await GetEventsAsync(addr, GetEventsContentType.JOINED, true, false, ct)
                        : null;

                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        title,
                        null,
                        SwimLanePresentationStyle.Medium,
                        @event,
                        preload
                    );
                }
            );

            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.OngoingEventsSwimlane,
                async (addr, preload, ct) =>
                {
                    string title = I18n.Get("EventSwimLineOngoingEventsTitle");
                    var @event = preload
                        ? await GetEventsAsync(addr, GetEventsContentType.ONGOING, true, false, ct)
                        : null;

                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        title,
                        null,
                        SwimLanePresentationStyle.Medium,
                        @event,
                        preload
                    );
                }
            );

            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.UpcomingEventsSwimlane,
                async (addr, preload, ct) =>
                {
                    string title = I18n.Get("EventSwimLineUpcomingEventsTitle");
                    var @event = preload
                        ? await GetEventsAsync(addr, GetEventsContentType.UPCOMING, true, false, ct)
                        : null;

                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        title,
                        null,
                        SwimLanePresentationStyle.Medium,
                        @event,
                        preload
                    );
                }
            );

            // Builds a container with no data and no awaits, so the lambda returns a completed
            // task instead of being async. The discarded parameters mean preload has no effect
            // here.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.EventTab.CreateEvent,
                (addr, _, _) =>
                {
                    return Task.FromResult<IContentContainer>(new EventCreateContainer(addr));
                }
            );

            // Each event detail list pages through LoadMoreEventsAsync with its own content type,
            // matching the type its initial fetch used further down.
            AddLoadMoreSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.UpcomingEvents,
                async (addr, context, ct) => { return await LoadMoreEventsAsync(addr, GetEventsContentType.UPCOMING, context, ct); }
            );
            AddLoadMoreSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.JoinedEvents,
                async (addr, context, ct) => { return await LoadMoreEventsAsync(addr, GetEventsContentType.JOINED, context, ct); }
            );
            AddLoadMoreSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.OngoingEvents,
                async (addr, context, ct) => { return await LoadMoreEventsAsync(addr, GetEventsContentType.ONGOING, context, ct); }
            );
            AddLoadMoreSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.SydenorEvents,
                async (addr, context, ct) => { return await LoadMoreEventsAsync(addr, GetEventsContentType.SYDENOR, context, ct); }
            );

            // Invitation paging has no content type and goes to a dedicated method.
            AddLoadMoreSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.EventInvitations,
                async (addr, context, ct) => { return await LoadMoreEventInvitationsAsync(addr, context, ct); }
            );
        }

        #endregion

        #region Event Detail

        /// <summary>
        /// Registers the event detail page and its three sections. The section factories fetch the
        /// detail again on their own when preloaded, and otherwise wait for the page to push data
        /// into them.
        /// </summary>
        private void SetEventDetailSupportedContent()
        {
            AddContainerSupport(
                AddressRegistry.DetailAddress.Event.Page,
                async (addr, _, ct) =>
                {
                    return await CreateEventDetailContentContainer(addr, ct);
                }
            );
            // GetEventDetailContentAsync checks that the address belongs to the event detail page
            // and throws otherwise.
            AddContainerSupport(
                AddressRegistry.DetailAddress.Event.Header,
                async (addr, preload, ct) =>
                {
                    var data = preload
                        ? await GetEventDetailContentAsync(addr, ct)
                        : null;

                    return ContentContainerFactory.CreateDetailPageHeader(addr, data);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Event.RouteProfile,
                async (addr, preload, ct) =>
                {
                    var data = preload
                        ? await GetEventDetailContentAsync(addr, ct)
                        : null;

                    return ContentContainerFactory.CreateDetailPageRouteProfile(addr, data);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Event.ActionButtons,
                async (addr, preload, ct) =>
                {
                    var data = preload
                        ? await GetEventDetailContentAsync(addr, ct)
                        : null;

                    return ContentContainerFactory.CreateDetailPageButtons(addr, data);
                }
            );
        }

        #endregion

        #region Event Invitation Detail

        /// <summary>
        /// Mirrors the event detail registrations for invitations, but the route profile section is
        /// built from the invited event instead of the invitation.
        /// </summary>
        private void SetEventInvitationDetailSupportedContent()
        {
            AddContainerSupport(
                AddressRegistry.DetailAddress.EventInvitation.Page,
                async (addr, _, ct) =>
                {
                    return await CreateEventInvitationDetailContentContainer(addr, ct);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.EventInvitation.Header,
                async (addr, preload, ct) =>
                {
                    var data = preload
                        ? await GetEventInvitationDetailContentAsync(addr, ct)
                        : null;

                    return ContentContainerFactory.CreateDetailPageHeader(addr, data);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.EventInvitation.RouteProfile,
                async (addr, preload, ct) =>
                {
                    // Unlike the header and buttons, this goes straight to the manager without the
                    // IsOfScreen check. It reads the "event-invitation-id" parameter and wraps
                    // only the embedded Event in an EventDetailViewModel.
                    var data = preload
                        ? new EventDetailViewModel((await eventManager.GetEventInvitationDetailAsync(addr.GetParameter("event-invitation-id"), ct: ct)).Event)
                        : null;

                    return ContentContainerFactory.CreateDetailPageRouteProfile(addr, data);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.EventInvitation.ActionButtons,
                async (addr, preload, ct) =>
                {
                    var data = preload
                        ? await GetEventInvitationDetailContentAsync(addr, ct)
                        : null;

                    return ContentContainerFactory.CreateDetailPageButtons(addr, data);
                }
            );
        }

        #endregion

        #region Event Tab Swim Lane Details

        /// <summary>
        /// The full-screen lists behind each Event tab swim lane. They use the same content type as
        /// their dashboard lane, but with no show-more tile and no recommended tag.
        /// </summary>
        private void SetEventTabSwimLanesDetailsSupportedContent()
        {
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.SydenorEvents,
                async (addr, _, ct) =>
                {
                    // The fetch is started here and handed over unawaited as a task;
                    // GetSwimLaneDetailAsync receives the task, not a finished list.
                    var data = GetEventsAsync(addr, GetEventsContentType.SYDENOR, false, false, ct);
                    // This is a localisation key, not display text; I18n.Get turns it into the
                    // title below.
                    const string title = "HomeSwimLineEvents";

                    return await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get(title),
                        data,
                        showToolbar: true
                    );
                }
            );

            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.EventInvitations,
                async (addr, _, ct) =>
                {
                    // This passes the task, as in the event lists; invitations have no tag option.
                    var data = GetEventInvitationsAsync(addr, false, ct);
                    const string title = "EventSwimLineInvitationsTitle";

                    return await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get(title),
                        data,
                        showToolbar: true
                    );
                }
            );

            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.JoinedEvents,
                async (addr, _, ct) =>
                {
                    var data = GetEventsAsync(addr, GetEventsContentType.JOINED, false, false, ct);
                    const string title = "EventSwimLineJoinedEventsTitle";

                    return await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get(title),
                        data,
                        showToolbar: true
                    );
                }
            );

            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.OngoingEvents,
                async (addr, _, ct) =>
                {
                    var data = GetEventsAsync(addr, GetEventsContentType.ONGOING, false, false, ct);
                    const string title = "EventSwimLineOngoingEventsTitle";

                    return await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get(title),
                        data,
                        showToolbar: true
                    );
                }
            );

            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.EventTab.UpcomingEvents,
                async (addr, _, ct) =>
                {
                    var data = GetEventsAsync(addr, GetEventsContentType.UPCOMING, false, false, ct);
                    const string title = "EventSwimLineUpcomingEventsTitle";

                    return await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get(title),
                        data,
                        showToolbar: true
                    );
                }
            );
        }

        #endregion

        #region Home Tab

        /// <summary>
        /// Registers the Home tab's Sydenor events lane, its detail list and its paging. These
        /// reuse the SYDENOR fetch under different addresses.
        /// </summary>
        private void SetHomeTabSupportedContent()
        {
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.HomeTab.SydenorEvents,
                async (addr, _, ct) =>
                {
                    const string title = "HomeSwimLineEvents";
                    var data = GetEventsAsync(addr, GetEventsContentType.SYDENOR, false, false, ct);

                    return await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get(title),
                        data,
                        showToolbar: true
                    );
                }
            );

            // Unlike the Event tab version, this lane is medium-sized, has a localised title and
            // shows no recommended tag, although it still adds the show-more tile.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.HomeTab.SydenorEventsSwimlane,
                async (addr, preload, ct) =>
                {
                    const string title = "HomeSwimLineEvents";
                    var @event = preload
                        ? await GetEventsAsync(addr, GetEventsContentType.SYDENOR, true, false, ct)
                        : null;

                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        I18n.Get(title),
                        null,
                        SwimLanePresentationStyle.Medium,
                        @event,
                        preload
                    );
                }
            );

            //Load More

            AddLoadMoreSupport(
                AddressRegistry.SwimLaneDetailAddress.HomeTab.SydenorEvents,
                async (addr, context, ct) => { return await LoadMoreEventsAsync(addr, GetEventsContentType.SYDENOR, context, ct); }
            );
        }

        #endregion

        #region Main Container

        /// <summary>
        /// Builds the Event tab page from its child swim lanes. Each child is awaited one after
        /// another, so the list keeps this order: Sydenor, invitations, joined, upcoming, ongoing,
        /// then the create tile when not on tvOS.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateDashboardEventTabContentContainer(IAddressable address, CancellationToken ct = default)
        {
            // The || short-circuits when the pattern match fails, so past this check
            // dashboardAddress is definitely assigned and its tab is the Event tab. An address for
            // another tab throws ArgumentException.
            if (!(address is DashboardScreenAddress dashboardAddress) || dashboardAddress.ActiveTab != DashboardScreenTab.EventTab)
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }

            // The component strings must match what the registered swim lane addresses resolve to,
            // or GetContentContainerAsync will not reach the factories above.
            var events = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent("SydenorEvents"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("EventInvitations"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("JoinedEvents"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("UpcomingEvents"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("OngoingEvents"), ct: ct)
            };

            // Leaves out the create-event tile on tvOS only; every other platform gets a sixth
            // child.
            if (!Platform.IsTvOs)
            {
                events.Add(await GetContentContainerAsync(address.WithComponent("CreateEvent"), ct: ct));
            }

            return new PageCompositeContentContainer(dashboardAddress, events);
        }

        /// <summary>
        /// Fetches the event detail once and then pushes one shared view model into each child
        /// container that accepts it. The background image in the page metadata comes from the same
        /// data. Throws ArgumentException for any address that is not an EventDetailScreenAddress.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateEventDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (!(address is EventDetailScreenAddress eventAddress))
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }

            // Uses the typed EventId property. GetEventDetailContentAsync reads the "event-id"
            // parameter instead, so both must name the same event.
            EventDetail contentData = await eventManager.GetEventDetailAsync(eventAddress.EventId, ct: ct);
            EventDetailViewModel viewModel = new EventDetailViewModel(contentData);

            var backgroundImage = new BackgroundImageViewModel(contentData.ImageUrl);

            var meta = new ContentContainerMetaData(null, null, backgroundImage);

            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent("HeaderContainerId"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("RouteProfileContainerId"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("ActionButtonsContainerId"), ct: ct)
            };

            // Only containers typed for EventDetailViewModel receive data; any other child is kept
            // in the page unchanged.
            containers.ForEach(c =>
            {
                if (c is BaseDataContentContainer<EventDetailViewModel> container)
                {
                    container.SetData(viewModel);
                }
            });

            return new PageCompositeContentContainer(eventAddress, containers, meta);
        }

        /// <summary>
        /// Works like the event detail page, but fetches an invitation and prepares two view
        /// models. Invitation-typed sections get the invitation model, and event-typed sections,
        /// such as the route profile, get a model of the invited event.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateEventInvitationDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (!(address is EventInvitationDetailScreenAddress eventAddress))
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }

            // The invitation's Event is dereferenced for the view model and the image, so an
            // invitation without an event would fail here.
            EventInvitationDetail contentData = await eventManager.GetEventInvitationDetailAsync(eventAddress.InvitationId, ct: ct);
            EventInvitationDetailViewModel viewModel = new EventInvitationDetailViewModel(contentData);
            EventDetailViewModel eventViewModel = new EventDetailViewModel(contentData.Event);

            var backgroundImage = new BackgroundImageViewModel(contentData.Event.ImageUrl);

            var meta = new ContentContainerMetaData(null, null, backgroundImage);

            // The three section factories run at the same time. Task.WhenAll returns results in
            // argument order, so header, route profile and buttons keep their order.
            // ConfigureAwait(false) means the code after it may run off the original context.
            var containers = (await Task.WhenAll(
                GetContentContainerAsync(address.WithComponent("HeaderContainerId"), ct: ct),
                GetContentContainerAsync(address.WithComponent("RouteProfileContainerId"), ct: ct),
                GetContentContainerAsync(address.WithComponent("ActionButtonsContainerId"), ct: ct)
            ).ConfigureAwait(false)).ToList();

            // The two type checks are independent, so a container receives whichever view model
            // its generic type accepts.
            containers.ForEach(c =>
            {
                if (c is BaseDataContentContainer<EventInvitationDetailViewModel> container)
                {
                    container.SetData(viewModel);
                }

                if (c is BaseDataContentContainer<EventDetailViewModel> container1)
                {
                    container1.SetData(eventViewModel);
                }
            });

            return new PageCompositeContentContainer(eventAddress, containers, meta);
        }

        #endregion

        #region Data Fetch

        /// <summary>
        /// Turns the manager's overview list for one content type into tile containers. A false
        /// showRecommendedTag gives a null tag, and addShowMore is passed on as given. Callers use
        /// (true, true) for the Event tab Sydenor lane and false for both in detail lists.
        /// </summary>
        private async Task<List<IContentContainer>> GetEventsAsync(IAddressable address, GetEventsContentType content, bool addShowMore = false,
            bool showRecommendedTag = false, CancellationToken ct = default)
        {
            IReadOnlyList<EventOverview> events = await eventManager.GetEventsAsync(content, ct: ct);

            // The tag text is looked up again on every call, not cached.
            string tagData = showRecommendedTag ? I18n.Get("TileSydenorRecommendedTag") : null;

            return events.ToContainerData(address, addShowMore, tagData);
        }

        /// <summary>
        /// Same as GetEventsAsync for invitations, without any tag; only the show-more flag is
        /// passed on.
        /// </summary>
        private async Task<List<IContentContainer>> GetEventInvitationsAsync(IAddressable address, bool addShowMore = false,
            CancellationToken ct = default)
        {
            IReadOnlyList<EventInvitation> eventInvitations = await eventManager.GetEventInvitationsAsync(ct: ct);

            return eventInvitations.ToContainerData(address, addShowMore);
        }

        /// <summary>
        /// Guards against addresses from other screens, then reads the event id from the "event-id"
        /// address parameter and wraps the fetched detail in a new view model.
        /// </summary>
        private async Task<EventDetailViewModel> GetEventDetailContentAsync(IAddressable address, CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Event.Page))
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            string eventId = address.GetParameter("event-id");

            EventDetail data = await eventManager.GetEventDetailAsync(eventId, ct: ct);

            return new EventDetailViewModel(data);
        }

        /// <summary>
        /// Same as the event version, but checks against the invitation detail page and uses the
        /// "event-invitation-id" parameter.
        /// </summary>
        private async Task<EventInvitationDetailViewModel> GetEventInvitationDetailContentAsync(IAddressable address, CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.EventInvitation.Page))
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            string eventInvitationId = address.GetParameter("event-invitation-id");

            EventInvitationDetail invitationData = await eventManager.GetEventInvitationDetailAsync(eventInvitationId, ct: ct);

            return new EventInvitationDetailViewModel(invitationData);
        }

        #endregion

        #region Load More

        /// <summary>
        /// Only range-based paging is supported; any other context throws. For example, Offset 20
        /// and Limit 10 ask the manager for the next ten events of this type, starting at 20. The
        /// result is converted with no show-more flag and no tag.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreEventsAsync(IAddressable address, GetEventsContentType content, ILoadMoreContext loadMore,
            CancellationToken ct = default)
        {
            if (!(loadMore is RangeLoadMoreContext loadMoreContext))
            {
                throw new ArgumentException($"The load more context is not supported: {loadMore}!");
            }

            // Cancellation is passed positionally, since this manager method takes offset and
            // limit first.
            IReadOnlyList<EventOverview> data =
                await eventManager.GetNextEventsAsync(content, loadMoreContext.Offset, loadMoreContext.Limit, ct);

            return data.ToContainerData(address);
        }

        /// <summary>
        /// Paging for invitations, with the same RangeLoadMoreContext rule and conversion as
        /// LoadMoreEventsAsync.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreEventInvitationsAsync(IAddressable address, ILoadMoreContext loadMore,
            CancellationToken ct = default)
        {
            if (!(loadMore is RangeLoadMoreContext loadMoreContext))
            {
                throw new ArgumentException($"The load more context is not supported: {loadMore}!");
            }

            IReadOnlyList<EventInvitation> data =
                await eventManager.GetNextEventInvitationsAsync(loadMoreContext.Offset, loadMoreContext.Limit, ct);

            return data.ToContainerData(address);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Ignores a null message or null event data. Otherwise it rebuilds an
        /// EventDetailScreenAddress from the event id and publishes an update for that detail page
        /// only.
        /// </summary>
        void IHandle<EventDetailRefreshedMessage>.Handle(EventDetailRefreshedMessage message)
        {
            if (message?.EventData is null) return;

            var updateSet = new IAddressable[]
            {
                new EventDetailScreenAddress(message.EventData.Id)
            };

            PublishContainerUpdateMessage(updateSet);
        }

        /// <summary>
        /// Maps a refreshed event group to the dashboard lanes that show it. A null message is
        /// ignored, and a group value not listed here throws ArgumentOutOfRangeException.
        /// </summary>
        void IHandle<EventGroupRefreshedMessage>.Handle(EventGroupRefreshedMessage message)
        {
            if (message is null) return;

            switch (message.EventsGroup)
            {
                // Sydenor events appear on both the Event and Home tabs, so two separate updates
                // are published.
                case GetEventsContentType.SYDENOR:
                    PublishContainerUpdateMessage(
                        new IAddressable[] { AddressRegistry.DashboardAddress.EventTab.SydenorEventsSwimlane });
                    PublishContainerUpdateMessage(
                        new IAddressable[] { AddressRegistry.DashboardAddress.HomeTab.SydenorEventsSwimlane });
                    return;
                // The JOINED group refreshes the lane registered under the UserEventsSwimlane
                // address.
                case GetEventsContentType.JOINED:
                    PublishContainerUpdateMessage(
                        new IAddressable[] { AddressRegistry.DashboardAddress.EventTab.UserEventsSwimlane });
                    return;
                case GetEventsContentType.ONGOING:
                    PublishContainerUpdateMessage(
                        new IAddressable[] { AddressRegistry.DashboardAddress.EventTab.OngoingEventsSwimlane });
                    return;
                case GetEventsContentType.UPCOMING:
                    PublishContainerUpdateMessage(
                        new IAddressable[] { AddressRegistry.DashboardAddress.EventTab.UpcomingEventsSwimlane });
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does not read the message at all, so even a null message triggers a refresh of the Event
        /// tab invitations lane.
        /// </summary>
        void IHandle<EventInvitationUpdatedMessage>.Handle(EventInvitationUpdatedMessage message)
        {
            PublishContainerUpdateMessage(
                new IAddressable[] { AddressRegistry.DashboardAddress.EventTab.EventInvitationsSwimlane }
            );
        }

        #endregion
    }
}
