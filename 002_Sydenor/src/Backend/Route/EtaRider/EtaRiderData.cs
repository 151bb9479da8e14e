/*
 * Pairs an estimated ride time with the reference virtual partner activity data it goes with.
 */
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Route.EtaRider
{
    public class EtaRiderData
    {
        public VirtualPartnerActivityContractData[] ReferenceVirtualPartner { get; set; }
        public System.TimeSpan EstimatedTime { get; set; }
    }
}
