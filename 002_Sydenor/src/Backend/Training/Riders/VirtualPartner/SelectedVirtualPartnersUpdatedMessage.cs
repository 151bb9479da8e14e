/*
 * Event carrying a route id and the virtual partners just saved for it, so listeners can use the
 * list without reloading it.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    public class SelectedVirtualPartnersUpdatedMessage
    {
        public SelectedVirtualPartnersUpdatedMessage(int routeId, IReadOnlyList<VirtualPartnerData> partners)
        {
            TargetRouteId = routeId;
            SelectedPartners = partners;
        }

        public int TargetRouteId { get; }
        public IReadOnlyList<VirtualPartnerData> SelectedPartners { get; }
    }
}
