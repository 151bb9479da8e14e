/*
 * Defines the container for a "show more" redirection tile and two load-more contexts, one paging
 * by token and one by offset.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.LoadMore
{
    public class ShowMoreTileContainer : TileContainer<AddressRedirectionViewModel>
    {
        public const int ShowMoreTileThreshold = 10;
        
        /// <summary>
        /// The tile's address is the parent address extended with the fixed "show-more-tile"
        /// component.
        /// </summary>
        public ShowMoreTileContainer(IAddressable parentAddress, AddressRedirectionViewModel data) : base(
            parentAddress.WithComponent("show-more-tile"), data)
        {
        }
    }

    /// <summary>
    /// Holds a token and a limit for token-based loading; neither value is checked here.
    /// </summary>
    public class TokenLoadMoreContext : ILoadMoreContext
    {
        public string Token { get; }
        public int    Limit { get; }

        public TokenLoadMoreContext(string token, int limit)
        {
            Token = token;
            Limit = limit;
        }
    }

    /// <summary>
    /// Holds an offset and a limit for range-based loading, stored exactly as given.
    /// </summary>
    public class RangeLoadMoreContext : ILoadMoreContext
    {
        public int Offset { get; }
        public int Limit  { get; }

        public RangeLoadMoreContext(int offset, int limit)
        {
            Offset = offset;
            Limit  = limit;
        }
    }
}
