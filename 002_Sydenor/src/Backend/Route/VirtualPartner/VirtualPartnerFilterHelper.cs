namespace Sydenor.Backend.Route.VirtualPartner
{
    /// <summary>
    /// Builds the search text of a virtual partner query from the list's filter.
    /// </summary>
    public static class VirtualPartnerFilterHelper
    {
        /// <summary>
        /// The routes API searches partners by name and takes no order, so the order the list
        /// shows does not change the query: the text is the filter, or null when it is empty.
        /// </summary>
        public static string Create(string filter, VirtualPartnerOrderBy orderBy, VirtualPartnerOrderDirection orderDirection) =>
            string.IsNullOrWhiteSpace(filter) ? null : filter.Trim();
    }
}
