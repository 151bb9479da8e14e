/*
 * Declares the virtual partner operations for a route: saving and loading the chosen partners, a
 * paged search of partners from the back end, the personal best alone, and the chosen partners
 * turned into riders ready to ride. VirtualPartnersResult carries one page of that search.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route.VirtualPartner;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    public interface IVirtualPartnerManager
    {
        List<VirtualPartnerData> LoadChosenVirtualPartners(int routeId);
        void SaveChosenVirtualPartners(int routeId, List<VirtualPartnerData> partners);
        Task<VirtualPartnersResult> GetVirtualPartners(int routeId, string searchString = null, float? weightedPower = null,
            bool includePersonalBest = true, int? limit = null, int? offset = null, CancellationToken ct = default);
        Task<VirtualPartnerData> LoadPersonalBest(int routeId, CancellationToken ct = default);
        Task<List<VirtualPartnerRiderDefinition>> GetVirtualPartnerRiderDefinitions(int routeId, bool includePersonalBest, CancellationToken ct = default);
    }

    public class VirtualPartnersResult
    {
        public VirtualPartnerData PersonalBestPartner { get; set; }
        public List<VirtualPartnerData> Friends { get; set; } = new();
        /// <summary>
        /// Same list as Friends, not a copy.
        /// </summary>
        public List<VirtualPartnerData> FriendsList => Friends;
    }
}
