namespace Sydenor.Backend.NetworkChecking.Model
{
    /// <summary>
    /// The order runs from least to most connected, and the values are implicit, 0 to 3.
    /// </summary>
    public enum NetworkCheckingStatusType
    {
        NotInitialized, // When app has just started we don't know status
        NotReachable, // When has no Internet Access e. g. in flight mode
        ReachableNotConnected, // When has access to internet, but Sydenor API is unreachable
        Connected, // When has access to the internet, and Sydenor API is reachable
    }
}
