/*
 * Builds containers for the Friend entity type from the runtime type of the Data payload. A
 * friends header becomes either an empty-state container or a detail-page header, and a friend
 * tile becomes a FriendTileContainer.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Friend;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.Backend.Friend.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class FriendContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Friend;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            IDataContentContainer container;
            
            switch (dataContainer.Data)
            {
                case FriendsHeaderViewModelContractData headerData:
                    // The empty-state container is chosen only when both counts are zero, and it
                    // receives just the address with no view model. For example, 0 offline and 0
                    // online gives NoFriendsContainer, while 0 offline and 3 online gives a
                    // detail-page header built from FriendsHeaderViewModel.
                    container = headerData.OfflineFriendsCount == 0 && headerData.OnlineFriendsCount == 0
                        ? new NoFriendsContainer(
                            dataContainer.ExtractAddress())
                        : ContentContainerFactory.CreateDetailPageHeader(
                            dataContainer.ExtractAddress(),
                            new FriendsHeaderViewModel(headerData));
                    break;
                case FriendTileViewModelContractData tileData:
                    container = new FriendTileContainer(
                        dataContainer.ExtractAddress(),
                        new FriendViewModel(tileData, "", null));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown friend container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
            
            return container;
        }
    }
}
