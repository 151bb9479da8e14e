/*
 * Bridges the per-route store of chosen partners and the BFF clients. Saving writes to the store
 * and then announces the new list. Searching maps the route's partners response into
 * VirtualPartnerData and tags the personal best. Building rider definitions loads the chosen list,
 * puts the personal best in front when asked, downloads every partner's ride in parallel and pairs
 * each partner with its ride. The static helper maps the names in a ride's time series to
 * SydenorAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    /// <summary>
    /// Virtual partners are earlier rides of a route (the user's best, friends') replayed in a
    /// ride. The chosen ones are stored per route; their rides are downloaded when a ride starts.
    /// </summary>
    public class VirtualPartnerManager : IVirtualPartnerManager
    {
        private readonly IUserProfileManager userProfileManager;
        private readonly IBffRoutesClient routesClient;
        private readonly IBffActivityClient activityClient;

        public VirtualPartnerManager(IUserProfileManager userProfileManager, IBffRoutesClient routesClient,
            IBffActivityClient activityClient)
        {
            this.userProfileManager = userProfileManager;
            this.routesClient = routesClient;
            this.activityClient = activityClient;
        }

        /// <summary>
        /// A new store is made on each use for whoever is signed in now, so a change of user is
        /// picked up without rebuilding the manager.
        /// </summary>
        private VirtualPartnerDao Dao => new(userProfileManager.GetUser()?.FirebaseUid);

        /// <summary>
        /// Callers always get a list they can change, empty when nothing is stored.
        /// </summary>
        public List<VirtualPartnerData> LoadChosenVirtualPartners(int routeId) =>
            Dao.Load(routeId) ?? new List<VirtualPartnerData>();

        public void SaveChosenVirtualPartners(int routeId, List<VirtualPartnerData> partners)
        {
            Dao.Save(routeId, partners);
            // Published only after the save, so listeners that reload from the store see the new
            // list.
            IoC.Get<IEventAggregator>()?.PublishOnBackgroundThread(new SelectedVirtualPartnersUpdatedMessage(routeId, partners));
        }

        public async Task<VirtualPartnersResult> GetVirtualPartners(int routeId, string searchString = null,
            float? weightedPower = null, bool includePersonalBest = true, int? limit = null, int? offset = null,
            CancellationToken ct = default)
        {
            var data = await routesClient.GetVirtualPartnersAsync(routeId.ToString(), searchString, weightedPower,
                includePersonalBest, limit, offset, ct).ConfigureAwait(false);
            return new VirtualPartnersResult
            {
                PersonalBestPartner = data?.PersonalBest != null
                    ? new VirtualPartnerData(data.PersonalBest, VirtualRiderType.MyPersonalBest)
                    : null,
                Friends = data?.Friends?.Select(f => new VirtualPartnerData(f)).ToList() ?? new List<VirtualPartnerData>(),
            };
        }

        public async Task<VirtualPartnerData> LoadPersonalBest(int routeId, CancellationToken ct = default) =>
            (await GetVirtualPartners(routeId, includePersonalBest: true, limit: 0, ct: ct).ConfigureAwait(false))
            .PersonalBestPartner;

        /// <summary>
        /// The chosen partners (and the personal best when asked) with their downloaded rides; a
        /// partner whose ride can't be had is left out.
        /// </summary>
        public async Task<List<VirtualPartnerRiderDefinition>> GetVirtualPartnerRiderDefinitions(int routeId,
            bool includePersonalBest, CancellationToken ct = default)
        {
            var partners = LoadChosenVirtualPartners(routeId);
            // The personal best is skipped when an equal entry is already chosen, so its ride
            // isn't downloaded twice; otherwise it goes first.
            if (includePersonalBest && await LoadPersonalBest(routeId, ct).ConfigureAwait(false) is { } best
                                    && !partners.Contains(best))
            {
                partners.Insert(0, best);
            }

            var result = new VirtualPartnerResult();
            // All downloads start at once and are awaited together; result collects each partner's
            // ride.
            await Task.WhenAll(partners.Select(async p =>
                result.Add(p, await activityClient.GetVirtualPartnerActivityAsync(p.ActivityId, ct).ConfigureAwait(false))));
            // Walking partners rather than result.Data keeps the chosen order, personal best
            // first, whatever order the downloads finished in.
            return partners.Where(p => result.Data.ContainsKey(p))
                .Select(p => new VirtualPartnerRiderDefinition(p, result.Data[p])).ToList();
        }

        /// <summary>
        /// Time series keyed by attribute name ("power", "speed"…); unknown names are dropped.
        /// </summary>
        public static Dictionary<SydenorAttribute, List<double>> ConvertToSydenorAttributeDictionary(
            Dictionary<string, List<double>> timeseries)
        {
            var result = new Dictionary<SydenorAttribute, List<double>>();
            if (timeseries == null)
            {
                return result;
            }
            foreach (var (key, values) in timeseries)
            {
                // The match ignores case, so "Power" and "POWER" both map; keys that differ only
                // in case land on one attribute, and the later one wins.
                if (Enum.TryParse<SydenorAttribute>(key, true, out var attribute))
                {
                    result[attribute] = values;
                }
            }
            return result;
        }
    }
}
