/*
 * Backs a friend detail panel: it loads the friend's data and, depending on their online state,
 * the route or event they are in, then passes it to the view. The friend UID, route id and event
 * id kept from the last load decide what the action button dispatches. With no event id it sends a
 * join teleport; with an event id it sends a watch teleport that includes it. Handle reloads the
 * panel on status updates for the same friend. Services and the view are fetched in Awake, so Set
 * must come after it.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using PeldaRia.UI.Util;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Friend.Dialogs
{
    public class FriendDetailPanelViewController : ViewController, IHandle<FriendStatusUpdateUIMessage>
    {
        private IFriendManager friendManager;
        private IEventManager eventManager;
        private IRouteManager routeManager;
        private IUiAnalyticsManager uiAnalyticsManager;
        
        private FriendDetailPanelView view;

        /// <summary>
        /// Set by Set; ActionButtonClicked and Handle both read these.
        /// </summary>
        private string friendFirebaseUid;
        private int routeId;
        private string eventId;
        
        protected override void Awake()
        {
            base.Awake();
            
            this.friendManager = IoC.Get<IFriendManager>();
            this.eventManager = IoC.Get<IEventManager>();
            this.routeManager = IoC.Get<IRouteManager>();
            this.uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            this.view = GetComponent<FriendDetailPanelView>();
        }

        public async void Set(string friendFirebaseUid)
        {
            FriendData friendData = await friendManager.GetFriendAsync(friendFirebaseUid);

            // The panel may be destroyed while awaiting, so each await is followed by an
            // IsDestroyed check before the view is touched.
            if (friendData == null || IsDestroyed)
            {
                return;
            }

            this.friendFirebaseUid = friendFirebaseUid;
            FriendOnlineStateData onlineState = friendData.OnlineState;
            this.eventId = null;

            // In training, the route comes from the online state; in an event, it comes from the
            // event detail.
            switch (onlineState.State)
            {
                case FriendOnlineState.InTraining:
                    this.routeId = onlineState.RouteId.Value;
                    RouteDetail routeDetail = await this.routeManager.GetRouteDetailAsync(this.routeId);

                    if (IsDestroyed)
                    {
                        break;
                    }
                    
                    view.Set(friendData.UserName, friendData.AvatarUrl, friendData.CareerLevel.BadgeUrl, onlineState.State, friendData.Gender, friendData.Age, friendData.CountryCode, routeDetail.RouteOverview);
                    break;
                case FriendOnlineState.InEvent:
                    // eventId is cleared before the switch, so the action returns to "join" mode
                    // after the friend leaves the event.
                    this.eventId = onlineState.EventId;

                    if (this.eventId.IsNullOrEmpty())
                    {
                        // Returns before loading the event, so the view keeps what it showed
                        // before.
                        return;
                    }

                    EventDetail eventDetail = await this.eventManager.GetEventDetailAsync(this.eventId);
                    this.routeId = eventDetail.Route.Id;
                    
                    if (IsDestroyed)
                    {
                        break;
                    }
                    
                    view.Set(friendData.UserName, friendData.AvatarUrl, friendData.CareerLevel.BadgeUrl, onlineState.State, friendData.Gender, friendData.Age, friendData.CountryCode, eventDetail);
                    break;
                default:
                    // Other states show only the friend's profile, with no route or event.
                    view.Set(friendData.UserName, friendData.AvatarUrl, friendData.CareerLevel.BadgeUrl, onlineState.State, friendData.Gender, friendData.Age, friendData.CountryCode);
                    break;
            }
        }

        public void ActionButtonClicked()
        {
            // Does nothing until Set has stored a friend UID.
            if (string.IsNullOrEmpty(this.friendFirebaseUid))
            {
                return;
            }
            
            if (string.IsNullOrEmpty(this.eventId))
            {
                // The analytics label matches the command: join for a route teleport, watch when
                // an event id is present.
                this.uiAnalyticsManager.SendInteraction(view, "join");
                UIController.Instance.AppCommandDispatcher.Dispatch(new TeleportToFriendCommand(this.friendFirebaseUid, this.routeId));
            }
            else
            {
                this.uiAnalyticsManager.SendInteraction(view, "watch");
                UIController.Instance.AppCommandDispatcher.Dispatch(new TeleportToFriendCommand(this.friendFirebaseUid, this.routeId, this.eventId));
            }
        }

        public void Handle(FriendStatusUpdateUIMessage message)
        {
            // Messages about other friends are ignored; a match reloads the panel through Set.
            if (message.CallerFirebaseUID != this.friendFirebaseUid)
            {
                return;
            }
            
            Set(this.friendFirebaseUid);
        }
    }
}
