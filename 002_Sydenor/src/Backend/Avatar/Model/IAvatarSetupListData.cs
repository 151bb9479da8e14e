namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Common interface for the data entities in app avatar menu items list, e.g. presets and parts.
    /// </summary>
    public interface IAvatarSetupListData
    {
        string Id { get; set; }
        string IconUrl { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        bool Owned { get; set; }
        /// <summary>
        /// Nullable because an item may have no price; owned items are told apart by Owned, not by
        /// price.
        /// </summary>
        int? Price { get; set; }
        AvatarColorsData AvailableColors { get; set; }
    }
}
