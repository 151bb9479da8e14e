/*
 * Supplies the containers for the friends detail page: a page composite, a header, and two grids
 * that split friends by online state. SetSupportedContent registers one factory per address. The
 * page factory first asks the friend manager for counts. It then returns either a lone no-friends
 * container or the header and both grids, requested through GetContentContainerAsync without
 * preloading. Grid factories fetch the whole friend list only when preload is true. A friend
 * status message publishes update messages for both grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.Backend.Friend.Model;

namespace Sydenor.Backend.Friend.Content
{
    public class FriendsContentProvider : SubContentProvider, IHandle<FriendStatusUpdateUIMessage>
    {
        private readonly IFriendManager friendsManager;

        public FriendsContentProvider(IFriendManager friendsManager)
        {
            this.friendsManager = friendsManager ?? throw new ArgumentNullException(nameof(friendsManager));
        }

        protected override void SetSupportedContent()
        {
            AddContainerSupport(DetailAddress.Friends.Page, async (addr, _, ct) => await CreateFriendsContentContainers(addr, ct));
            // The header gets an empty title string and needs no fetching, so its result is
            // wrapped in a completed task.
            AddContainerSupport(DetailAddress.Friends.Header, (addr, _, _) => Task.FromResult((IContentContainer)ContentContainerFactory.CreateDetailPageHeader(addr, new FriendsHeaderViewModel(string.Empty))));
            AddContainerSupport(DetailAddress.Friends.OnlineFriendsGrid, async (addr, preload, ct) =>
            {
                var title = I18n.Get("FriendsOnlineSwimlaneTitle");
                
                // When preload is false, no friend data is fetched and the grid is created with
                // null items.
                var contentItems = preload ? await GetOnlineFriendsContent(addr, ct) : null;
                return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.MediumSquare, contentItems: contentItems);
            });
            AddContainerSupport(DetailAddress.Friends.OfflineFriendsGrid, async (addr, preload, ct) =>
            {
                var title = I18n.Get("FriendsOfflineSwimlaneTitle");
                
                var contentItems = preload ? await GetOfflineFriendsContent(addr, ct) : null;
                return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Tiny, contentItems: contentItems);
            });
        }

        /// <summary>
        /// Each call fetches the full list again and keeps only friends whose state is exactly
        /// Offline.
        /// </summary>
        private async Task<List<IContentContainer>> GetOfflineFriendsContent(IAddressable addr, CancellationToken ct)
        {
            var data = await friendsManager.GetAllFriendsAsync(ct);
            return data
                .Where(f => f.OnlineState.State == FriendOnlineState.Offline)
                .Select(f => new FriendTileContainer(addr, new FriendViewModel(f, "")))
                .ToList<IContentContainer>();
        }
        
        /// <summary>
        /// Every state other than Offline counts as online, so within one fetched list each friend
        /// fits exactly one of the two grids.
        /// </summary>
        private async Task<List<IContentContainer>> GetOnlineFriendsContent(IAddressable addr, CancellationToken ct)
        {
            var data = await friendsManager.GetAllFriendsAsync(ct);
            return data
                .Where(f => f.OnlineState.State != FriendOnlineState.Offline)
                .Select(f => new FriendTileContainer(addr, new FriendViewModel(f, "")))
                .ToList<IContentContainer>();
        }

        private async Task<IContentContainer> CreateFriendsContentContainers(IAddressable addr, CancellationToken ct)
        {
            // Let's check first if the user has any friends, and if not, then we don't need to create any other containers
            var friendsCounts = await friendsManager.GetFriendsCountsAsync(ct); 
            var containers = new List<IContentContainer>();
            
            // With a total of zero, the page holds only the no-friends container, and the header
            // and grids are never requested.
            if (friendsCounts.Total == 0)
            {
                containers.Add(new NoFriendsContainer(addr.WithComponent(DetailAddress.Friends.NoFriendsContainerId)));
                return new PageCompositeContentContainer(addr, containers);
            }

            // Children are requested with preload false, so the grids are built without fetching
            // friends here.
            containers.Add(await GetContentContainerAsync(addr.WithComponent(DetailAddress.Friends.HeaderContainerId), false, ct));
            containers.Add(await GetContentContainerAsync(addr.WithComponent(DetailAddress.Friends.OnlineFriendsGridContainerId), false, ct));
            containers.Add(await GetContentContainerAsync(addr.WithComponent(DetailAddress.Friends.OfflineFriendsGridContainerId), false, ct));
            
            return new PageCompositeContentContainer(addr, containers);
        }

        /// <summary>
        /// Both grids are republished because a status change can move a friend from the offline
        /// grid to the online grid or back.
        /// </summary>
        public void Handle(FriendStatusUpdateUIMessage message)
        {
            PublishContainerUpdateMessage(DetailAddress.Friends.OfflineFriendsGrid);
            PublishContainerUpdateMessage(DetailAddress.Friends.OnlineFriendsGrid);
        }
    }
}
