namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Address type. The address can be either absolute or relative. Differences explained in comments below. 
    /// </summary>
    public enum AddressType
    {
        /// <summary>
        /// Absolute address.
        /// Example:
        /// <code>/screen/dashboard</code>
        /// or
        /// <code>/collection?id=flatlandFeelGood</code>
        /// </summary>
        AbsoluteAddress,
        
        /// <summary>
        /// Relative address.
        /// Example:
        /// <code>
        /// ../collection?id=flatlandFeelGood
        /// </code>
        /// </summary>
        RelativeAddress
    }
}
