/*
 * Sort direction used when ordering virtual partners: ascending or descending.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum VirtualPartnerOrderDirection
    {
        Ascending = 0,
        Descending = 1,
    }
}
