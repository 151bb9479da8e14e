/*
 * Drives the virtual-partner picker for one route. Init loads the partners already chosen for that
 * route, fills the personal-record and friends sections, and starts a fetch of recommended passes
 * near the user's own W/kg. Text or power searches cancel any search still in flight, wait a
 * second, then query the partner manager, so quick typing only sends the last query. Adding or
 * removing a partner rewrites the route's saved list and redraws the friends section, while the
 * personal-best entry is kept as a flag in local settings instead. Screen updates after an await
 * resume on the main thread first.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.Utils.Threading;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;
using Sydenor.Backend.User.Model;

namespace Sydenor.UI.UIToolkit.RideSettings.VirtualPartners
{
    public class VirtualPartnerSelectionScreenController : UitkScreenController
    {
        private const int RecommendedPassesLimit = 6;
        private const int SearchResultsLimit = 20;
        
        private VirtualPartnerSelectionScreen screen;
        
        /// <summary>
        /// Partners saved for the current route; loaded in Init and kept in step with storage by
        /// AddVirtualPartner and RemoveVirtualPartner.
        /// </summary>
        private List<VirtualPartnerData> alreadySelectedVirtualPartners = new List<VirtualPartnerData>();
        private List<VirtualPartnerData> friendVirtualPartners = new List<VirtualPartnerData>();
        /// <summary>
        /// Source for the one search allowed in flight; each new search cancels, disposes and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource userSearchCts;
        private IUserSettingsManager userSettingsManager;
        private IVirtualPartnerManager virtualPartnerManager;
        private IUserProfileManager userProfileManager;
        
        /// <summary>
        /// Stays -1 until Init sets the route.
        /// </summary>
        private int routeId = -1;

        protected override void Awake()
        {
            base.Awake();
      
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            virtualPartnerManager = IoC.Get<IVirtualPartnerManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            
            // Null if the base screen is of another type.
            screen = baseScreen as VirtualPartnerSelectionScreen;
        }
        
        public void Init(int routeIdToSet, VirtualPartnerData personalRecord, List<VirtualPartnerData> friendVirtualPartnersToSet)
        {
            routeId = routeIdToSet;
            friendVirtualPartners = friendVirtualPartnersToSet;
            // Replaces the list, so selections from a previous route don't carry over.
            alreadySelectedVirtualPartners =  virtualPartnerManager.LoadChosenVirtualPartners(routeId);
            
            screen.SetPersonalRecord(personalRecord, userSettingsManager.GetLocalSettings().PersonalBestVirtualRider);
            screen.SetFriendsSection(friendVirtualPartners, alreadySelectedVirtualPartners);
            screen.SetLoading(false);
            // Started without awaiting, so Init returns while recommendations load.
            FetchRecommendedPassesAsync().AsyncCall(nameof(Init));
        }

        public void SearchUsers(string searchString)
        {
            // Cancelling first stops a stale delayed search before it reaches the manager or
            // overwrites newer results.
            userSearchCts?.Cancel();
            userSearchCts?.Dispose();
            userSearchCts = null;
            
            // Empty input returns to the recommended list, 1–2 characters only cancel, and 3 or
            // more start a search; "  Ab " trims to "ab" and is ignored.
            searchString = searchString.Trim().ToLowerInvariant();
            
            if (searchString.Length == 0)
            {
                FetchRecommendedPassesAsync().AsyncCall(nameof(SearchUsers));
            }
            else if (searchString.Length >= 3)
            {
                userSearchCts = new CancellationTokenSource();
                SearchUsersAsync(searchString: searchString, ct: userSearchCts.Token).AsyncCall(nameof(SearchUsers));
            }
        }
        
        public void SearchUsers(float weightedPower)
        {
            userSearchCts?.Cancel();
            userSearchCts?.Dispose();
            userSearchCts = null;
            
            // A negative power only cancels the running search.
            if (weightedPower >= 0)
            {
                userSearchCts = new CancellationTokenSource();
                SearchUsersAsync(searchNumber: weightedPower, ct : userSearchCts.Token).AsyncCall(nameof(SearchUsers));
            }
        }    

        private async Task SearchUsersAsync(string searchString = null, float? searchNumber = null, CancellationToken ct = default)
        {
            try
            {
                // Acts as a debounce: a newer search cancels this token during the wait, and
                // Task.Delay then throws, ending here quietly.
                await Task.Delay(1000, ct);

                var result = await virtualPartnerManager.GetVirtualPartners(
                    routeId,
                    searchString: searchString,
                    weightedPower: searchNumber,
                    includePersonalBest: false,
                    limit: SearchResultsLimit,
                    offset: 0,
                    ct: ct
                );
                // Result handling moves to Unity's main thread, then cancellation is checked again
                // so a search replaced during the request doesn't overwrite newer results.
                await Awaitable.MainThreadAsync();
                ct.ThrowIfCancellationRequested();

                screen.ShowSearchResults(result.Friends, alreadySelectedVirtualPartners);
            }
            catch (Exception e)
            {
                // Cancellation, including the TaskCanceledException from Task.Delay, is expected
                // and shows nothing.
                if (e is OperationCanceledException)
                {
                    return;
                }
                
                Log.Error($"Error searching virtual partners: {e}");
                await Awaitable.MainThreadAsync();
              
                // On failure an empty list replaces the results, unless a newer search has taken
                // over.
                if (!ct.IsCancellationRequested)
                {
                    screen.ShowSearchResults(new List<VirtualPartnerData>(), null);
                }
            }
        }
        
        private async Task FetchRecommendedPassesAsync(CancellationToken ct = default)
        {
            try
            {
                var user = await userProfileManager.GetUserAsync(false, ct);
                
                if (user == null)
                {
                    await Awaitable.MainThreadAsync();
                    screen.ShowRecommendedPasses(new List<VirtualPartnerData>());
                    return;
                }
                
                // Recommendations centre on the user's FTP per kilogram, e.g. 240 over 80 gives 3.
                var wkg = user.Ftp / user.Weight;
                
                var result = await virtualPartnerManager.GetVirtualPartners(
                    routeId,
                    weightedPower: wkg,
                    includePersonalBest: false,
                    limit: RecommendedPassesLimit,
                    offset: 0,
                    ct: ct
                );
               
                // A missing list counts as empty, and partners already chosen are dropped so only
                // new ones are offered.
                var partners = result.Friends ?? new List<VirtualPartnerData>();
                partners.RemoveAll(vp => alreadySelectedVirtualPartners.Contains(vp));
              
                await Awaitable.MainThreadAsync();
                ct.ThrowIfCancellationRequested();

                screen.ShowRecommendedPasses(partners);
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException)
                {
                    return;
                }
                
                Log.Error($"Error searching recommended virtual partners: {e}");
                await Awaitable.MainThreadAsync();
                screen.ShowRecommendedPasses(new List<VirtualPartnerData>());
            }
        }
        
        public bool IsVirtualPartnerAdded(VirtualPartnerData vp)
        {
            // Personal best lives in local settings, not in the route's saved list.
            if (vp.Type == VirtualRiderType.MyPersonalBest)
            {
                return userSettingsManager.GetLocalSettings().PersonalBestVirtualRider;
            }
            
            return alreadySelectedVirtualPartners.Contains(vp);
        }
        
        public void AddVirtualPartner(VirtualPartnerData vp)
        {
            if (vp.Type == VirtualRiderType.MyPersonalBest)
            {
                userSettingsManager.SaveLocalSettings(settings =>
                {
                    settings.PersonalBestVirtualRider = true;
                });
                
                return;
            }

            // Guards against adding the same partner twice, using the type's equality.
            if (alreadySelectedVirtualPartners.Contains(vp))
            {
                return;
            }

            alreadySelectedVirtualPartners.Add(vp);
            
            virtualPartnerManager.SaveChosenVirtualPartners(routeId, alreadySelectedVirtualPartners);

            ReloadFriendsSection();
        }

        public void RemoveVirtualPartner(VirtualPartnerData vp)
        {
            if (vp.Type == VirtualRiderType.MyPersonalBest)
            {
                userSettingsManager.SaveLocalSettings(settings =>
                {
                    settings.PersonalBestVirtualRider = false;
                });
                
                return;
            }
            
            // Removing a partner not in the list changes nothing, but the list is still saved and
            // redrawn.
            alreadySelectedVirtualPartners.Remove(vp);
            
            virtualPartnerManager.SaveChosenVirtualPartners(routeId, alreadySelectedVirtualPartners);

            ReloadFriendsSection();
        }

        private void ReloadFriendsSection()
        {
            // Redrawn with the current selection so the section reflects the change just saved.
            screen.SetFriendsSection(friendVirtualPartners, alreadySelectedVirtualPartners);
        }
     }
}
