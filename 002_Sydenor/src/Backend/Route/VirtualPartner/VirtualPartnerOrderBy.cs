namespace Sydenor.Backend.Route.VirtualPartner
{
    /// <summary>
    /// Explicit values keep existing numbers stable if members are added.
    /// </summary>
    public enum VirtualPartnerOrderBy
    {
        /// <summary>
        /// Order by Watt/kg.
        /// </summary>
        Wattkg = 0,
        /// <summary>
        /// Order by time.
        /// </summary>
        Time = 1,
    }
}
