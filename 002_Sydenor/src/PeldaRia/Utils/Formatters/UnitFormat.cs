namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Explicit numbers keep the format choice stable.
    /// </summary>
    public enum UnitFormat
    {
        /// <summary>
        /// Old style, used in most of the old places
        /// </summary>
        Style1 = 0,

        /// <summary>
        /// Unit formatting for new way
        /// </summary>
        Style2 = 1
    }
}
