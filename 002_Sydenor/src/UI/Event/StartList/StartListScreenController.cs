/*
 * Loads an event's start list through the event manager, keeps it in memory and pushes a filtered,
 * sorted view into the racers list whenever the search text, sort key or direction changes.
 * Loading begins in Start and repeats from Update once more than 300 seconds have passed since the
 * last attempt, with the screen's loading indicator shown around each fetch. Selecting a rider
 * fetches their avatar setup and shows it only if that rider is still the latest selection and the
 * component still exists. EventData must be set before Start because its Id drives the fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Model;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common.Screens;
using UnityEngine.Assertions;

namespace Sydenor.UI.Event.StartList
{
    /// <summary>
    /// Content controller that is shared between both mobile and desktop version of
    /// the start list screen and drives the decorated versions.
    /// </summary>
    public class StartListScreenController : AppScreenController
    {
        public enum RacersOrderType
        {
            Name,
            Ftp
        }

        public enum RacersOrderDirection
        {
            Ascending,
            Descending
        }

        public struct StartListEventData
        {
            public string Id;
            public EventType Type;
            public string LeaderFirebaseUid; // Only for group ride
        }

        /// <summary>
        /// Seconds between automatic reloads, compared against Clock.SecondsSince in Update.
        /// </summary>
        private const float AutoRefreshInterval = 300f;

        // Content data
        
        public StartListEventData EventData { get; set; }

        // UI components

        public RacersListViewController RacersListViewController { get; set; }

        // Runtime data

        private string userNameFilter = string.Empty;
        /// <summary>
        /// Last downloaded start list; it is null before the first load or after a fetch that
        /// returned null, and UpdateRacerList then does nothing.
        /// </summary>
        private IReadOnlyList<EventRider> riders;
        private RacersOrderType orderType;
        private RacersOrderDirection orderDirection;
        /// <summary>
        /// Set when a load begins, not when it ends, so Update does not start a second fetch while
        /// one is still running unless it runs longer than the interval.
        /// </summary>
        private TimeSpan lastLoadDataAttempt;
        private StartListScreenBase screen;
        private IEventManager eventManager;
        private IAvatarInfoManager avatarInfoManager;
        /// <summary>
        /// Uid of the most recently requested rider, used to drop avatar responses that belong to
        /// earlier selections.
        /// </summary>
        private string selectedUserFirebaseUid;

        protected override void Awake()
        {
            base.Awake();

            eventManager = IoC.Get<IEventManager>();

            screen = GetComponent<StartListScreenBase>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
        }

        protected override void Start()
        {
            base.Start();

            // ReSharper disable once UnusedVariable
            LoadData().AsyncCall();
        }

        protected void Update()
        {
            if (Clock.SecondsSince(lastLoadDataAttempt) > AutoRefreshInterval) // Seconds
                // ReSharper disable once UnusedVariable
                LoadData().AsyncCall();
        }

        protected override void OnDestroy()
        {
            selectedUserFirebaseUid = null;

            base.OnDestroy();
        }

        public void Search(string userName)
        {
            userNameFilter = userName;

            UpdateRacerList();
        }

        public void SetOrderType(RacersOrderType type)
        {
            orderType = type;

            UpdateRacerList();
        }

        public void SetOrder(RacersOrderDirection order)
        {
            orderDirection = order;

            UpdateRacerList();
        }

        private async Task LoadData()
        {
            screen.ShowLoading(true);

            // Stamped before the await so the next Update already sees a fresh attempt.
            lastLoadDataAttempt = Clock.Now;

            riders = await eventManager.GetStartListAsync(EventData.Id);

            // The leader uid is stored on the list view before sorting because UpdateRacerList
            // reads it from there to put the leader first.
            if (EventData.Type == EventType.GroupRide)
            {
                this.RacersListViewController.GroupRideLeaderFirebaseUid = EventData.LeaderFirebaseUid;
            }

            // The component may be destroyed while the fetch awaits; the screen is then left
            // alone.
            if (IsDestroyed)
                return;

            // A null list is only logged; the screen is still told the load ended and the loading
            // indicator is hidden.
            if (riders == null)
            {
                log.Warn("Online race detail download failed");
            }
            else
            {
                // Refresh rider list viewer.
                UpdateRacerList();
            }

            // Download done
            screen.UpdateOnDataLoad();

            screen.ShowLoading(false);
        }

        public async Task LoadUserSetup(string firebaseUid)
        {
            if (string.IsNullOrEmpty(firebaseUid))
                return;

            // Recorded before the await so a later selection overwrites it: if A and then B are
            // tapped and A's setup arrives last, the uid is B and A's setup is dropped.
            selectedUserFirebaseUid = firebaseUid;

            var userAvatarSetup = await avatarInfoManager.GetAnyUserAvatarSetupAsync(firebaseUid);

            if (IsDestroyed)
                return;

            if (userAvatarSetup != null && selectedUserFirebaseUid == firebaseUid)
                await screen.ShowUserSetup(userAvatarSetup);
        }

        private void UpdateRacerList()
        {
            if (riders == null)
                return;

            // Apply filer by name.
            var query = riders;
            // Case-insensitive substring match by lowering both sides; an empty or whitespace
            // filter keeps every rider, and ToList stores the result as a list.
            if (!string.IsNullOrWhiteSpace(userNameFilter))
            {
                query = query
                    .Where(a => a.UserName.ToLower().Contains(userNameFilter.ToLower()))
                    .ToList();
            }

            // Apply order.
            // First, set group leader ordering;
            var orderedQuery = query
                .OrderByDescending(r => r.FirebaseUid == this.RacersListViewController.GroupRideLeaderFirebaseUid);

            // The leader key sorts first (true before false under descending order), so the leader
            // stays on top; ThenBy orders by Ftp or UserName only within the leader and non-leader
            // groups, and Name is the fallback for any type other than Ftp.
            if (orderType == RacersOrderType.Ftp)
            {
                if (orderDirection == RacersOrderDirection.Ascending)
                    orderedQuery = orderedQuery.ThenBy(r => r.Ftp);
                else
                    orderedQuery = orderedQuery.ThenByDescending(r => r.Ftp);
            }
            else
            {
                if (orderDirection == RacersOrderDirection.Ascending)
                    orderedQuery = orderedQuery.ThenBy(r => r.UserName);
                else
                    orderedQuery = orderedQuery.ThenByDescending(r => r.UserName);
            }

            RacersListViewController.SetItems(orderedQuery);
        }
    }
}
