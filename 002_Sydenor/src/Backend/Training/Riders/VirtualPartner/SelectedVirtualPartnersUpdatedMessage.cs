using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    public class SelectedVirtualPartnersUpdatedMessage
    {
        public SelectedVirtualPartnersUpdatedMessage(int routeId, IReadOnlyList<VirtualPartnerData> partners)
        {
            RouteId = routeId;
            Partners = partners;
        }

        public int RouteId { get; }
        public IReadOnlyList<VirtualPartnerData> Partners { get; }
    }
}
