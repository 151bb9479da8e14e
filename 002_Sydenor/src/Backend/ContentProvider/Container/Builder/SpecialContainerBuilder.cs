/*
 * Handles content that is not tied to a single feature: address redirections, promo tiles and
 * custom tiles. Unlike the other builders, Build dispatches on EntityType first, and each private
 * helper then narrows the choice further. The redirection helper narrows by DataContainerType, and
 * the custom and promo helpers narrow by the runtime type of Data. Redirection containers take
 * their target address from the Data payload rather than from ExtractAddress.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Common;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.Content.Container;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Container.Builder;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Workout.Content.Container;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class SpecialContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.AddressRedirection || 
                   entityType == ContentEntityType.PromoTile ||
                   entityType == ContentEntityType.CustomTile;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            // EntityType is checked again here even though CanBuild lists the same three types. A
            // container passed in without a prior CanBuild check therefore still fails with
            // ArgumentOutOfRangeException for any other entity type.
            switch (dataContainer.EntityType)
            {
                case ContentEntityType.AddressRedirection:
                    return BuildAddressRedirectionContainer(dataContainer);
                case ContentEntityType.CustomTile:
                    return BuildCustomContainer(dataContainer);
                case ContentEntityType.PromoTile:
                    return BuildPromoTileContainer(dataContainer);
                default:
                    throw new ArgumentOutOfRangeException($"Unknown entity type: {dataContainer.EntityType}");
            }
        }

        private static IContentContainer BuildAddressRedirectionContainer(ContentDataContainerContractData container)
        {
            // Here Data is expected to hold a ContentAddress. The as cast yields null instead of
            // throwing when Data holds something else, and that null is passed on to the
            // ContentContainerAddress constructor.
            switch (container.DataContainerType)
            {
                case ContentDataContainerType.ShowMoreTile:
                    // The show-more tile is the only case that uses two addresses. Its own address
                    // comes from container.Address and its redirect target comes from Data,
                    // whereas upload and create-event use the Data address as their own.
                    return new ShowMoreTileContainer(new ContentContainerAddress(container.Address),
                        new AddressRedirectionViewModel(new ContentContainerAddress(container.Data as ContentAddress), null));
                case ContentDataContainerType.Upload:
                    return new WorkoutUploadContainer(new ContentContainerAddress(container.Data as ContentAddress));
                case ContentDataContainerType.CreateEvent:
                    return new EventCreateContainer(new ContentContainerAddress(container.Data as ContentAddress)); 
                default:
                    throw new ArgumentOutOfRangeException(nameof(container.DataContainerType), container.DataContainerType,
                        $"The data container type {container.DataContainerType} is not supported for address redirection!");
            }
        }

        private static IContentContainer BuildCustomContainer(ContentDataContainerContractData container)
        { 
            switch (container.Data)
            {
                // The custom and promo helpers follow the usual builder pattern: one accepted
                // payload type, wrapped in its view model, with the address taken from
                // ExtractAddress.
                case CustomTileViewModelContractData data:
                    var viewModel = new CustomTileViewModel(data);
                    return new CustomTileContainer(container.ExtractAddress(), viewModel);
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (container.Data?.GetType().FullName ?? "null"));
            }
        }

        private static IContentContainer BuildPromoTileContainer(ContentDataContainerContractData container)
        { 
            switch (container.Data)
            {
                case PromoTileViewModelContractData data:
                    var viewModel = new PromoTileViewModel(data);
                    return new PromoTileContainer(container.ExtractAddress(), viewModel);
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (container.Data?.GetType().FullName ?? "null"));
            }
        }
    }
}
