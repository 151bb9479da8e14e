/*
 * Factory for composite and detail-page containers. The swim lane and grid helpers pass their
 * arguments straight to constructors. The two collection helpers first check the address's screen,
 * then build CollectionMetaData from the arguments and address parameters. The detail-page helpers
 * give each data container a fixed address component unless it is already present, so repeated
 * calls do not stack it. Extension methods at the end map contract presentation styles and
 * metadata to client types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.Sys;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public static class ContentContainerFactory
    {
        public static ICompositeContentContainer CreateSwimLane(
            IAddressable address,
            string title, 
            string description = null,
            SwimLanePresentationStyle presentationStyle = SwimLanePresentationStyle.Medium,
            List<IContentContainer> containers = null,
            bool preload = false,
            bool canLoadMore = false, string floatingBackgroundUrl = null)
        {
            // Containers may stay null here and be supplied later through SetContainers or
            // AddContainers.
            return new SwimLaneContainer(address, title, description, presentationStyle, containers, preload,
                canLoadMore, floatingBackgroundUrl);
        }
        
        public static ICompositeContentContainer CreateSwimLaneLaneDetail(
            IAddressable address,
            string title, 
            List<IContentContainer> containers, 
            SwimLanePresentationStyle style = SwimLanePresentationStyle.Medium,
            bool canLoadMore = false)
        {
            // Only swim-lane detail screen addresses are accepted; any other address throws before
            // metadata is built.
            if(!address.IsScreen(SwimLaneDetailScreenAddress.Any))
                throw new ArgumentException($"The container factory method does not support given address: {address}!"); 
            
            // If the parameter is absent, swimLaneId keeps its default. It becomes the metadata
            // slug, which CollectionDetailContainer appends to this address as a component.
            address.Parameters.TryGetValue("swimlane-id", out var swimLaneId);
            
            // The arguments follow the same order as in CreateCollectionDetail below: no
            // description, background, sort settings, provider slug or controls, not editable, and
            // an empty collection type.
            var metaData = new CollectionMetaData(
                title, 
                null, 
                null, 
                swimLaneId,
                false,
                null, 
                "",
                null,
                null,style);

            // Preload is forced on; load-more additionally needs at least 48 children, which
            // CollectionDetailContainer enforces.
            return new CollectionDetailContainer(address, containers, metaData, true, canLoadMore);
        }

        public static ICompositeContentContainer CreateCollectionDetail(
            IAddressable address,
            List<IContentContainer> containers,
            CompositeContainerMetaData metaData,
            bool canLoadMore = false)
        {
            // Addresses that are not of the collection detail screen throw ArgumentException.
            if(!address.IsOfScreen(CollectionDetailScreenAddress.Any))
                throw new ArgumentException($"The container factory method does not support given address: {address}!"); 

            // collectionType is read from the address, not from the metadata. Only the exact
            // string "Workout" selects workout sort settings; any other value, or a missing one,
            // selects route sort settings.
            address.Parameters.TryGetValue("collection-type", out var collectionType);

            var title = metaData.Title;
            var description = metaData.Description;
            // The background is always built as a dynamic, non-blurred image even when
            // BackgroundUrl is null, unlike ToMetaData, which then omits it.
            // metaData.CollectionMetaData must be non-null, and the style is fixed to Medium.
            var collectionMetaData = new CollectionMetaData(
                title,
                description,
                new BackgroundImageViewModel(metaData.BackgroundUrl, BackgroundImageViewModel.BackgroundType.Dynamic, false),
                metaData.CollectionMetaData.Slug, 
                metaData.CollectionMetaData.IsEditable,
                collectionType == "Workout"
                    ? SortSettingsOptions.DefaultWorkoutSortSettings
                    : SortSettingsOptions.DefaultRouteSortSettings,
                collectionType,
                metaData.CollectionMetaData.ExternalProviderSlug,
                metaData.CollectionMetaData.CollectionControls,
                SwimLanePresentationStyle.Medium);

            return new CollectionDetailContainer(address, containers, collectionMetaData, true, canLoadMore);
        }
        
        public static ICompositeContentContainer CreateGrid(
            IAddressable address,
            string title, 
            SwimLanePresentationStyle presentationStyle = SwimLanePresentationStyle.Medium,
            List<IContentContainer> containers = null,
            bool preload = false,
            bool canLoadMore = false,
            RemoteAppAction remoteAppAction = null)
        {
            // Only the title reaches the grid's metadata; description and background stay null.
            return new GridContainer(address, title, presentationStyle, containers, preload, 
                canLoadMore, remoteAppAction);
        }

        public static IDataContentContainer CreateDetailPageHeader<T>(IAddressable address, T data) 
            where T : IContentData
        {
            // The component counts if it appears anywhere in the address. For example, [a, b]
            // becomes [a, b, HeaderContainerId], while [a, HeaderContainerId] is kept unchanged. A
            // null Components list always gets the component appended.
            var components = address.Components;
            var headerAddress = components != null && components.Contains("HeaderContainerId") 
                ? address 
                : address.WithComponent("HeaderContainerId");
            
            return new DetailPageHeaderContainer<T>(headerAddress, data);
        }
        
        public static IDataContentContainer CreateDetailPageRouteProfile<T>(IAddressable address, T data) 
            where T : IContentData
        {
            var components = address.Components;
            // The same check-then-append rule, applied with the RouteProfile component.
            var routeProfileAddress = components != null && components.Contains("RouteProfile") 
                ? address 
                : address.WithComponent("RouteProfile");
            
            return new DetailPageRouteProfileContainer<T>(routeProfileAddress, data);
        }
        
        public static IDataContentContainer CreateDetailPageButtons<T>(IAddressable address, T data) 
            where T : IContentData
        {
            var components = address.Components;
            // The same rule with the action-buttons component; the challenge and control-workout
            // builders reach it for their button payloads.
            var actionButtonsAddress = components != null && components.Contains("ActionButtonsContainerId") 
                ? address 
                : address.WithComponent("ActionButtonsContainerId");
            
            return new DetailPageButtonsContainer<T>(actionButtonsAddress, data);
        }
        
        public static IDataContentContainer CreateDetailPageDataTable<T>(IAddressable address, T data) 
            where T : IContentData
        {
            var components = address.Components;
            // The same rule with the data-table component.
            var tableDetailAddress = components != null && components.Contains("DataTableContainerId") 
                ? address 
                : address.WithComponent("DataTableContainerId");
            
            return new DetailPageDataTableContainer<T>(tableDetailAddress, data);
        }

        public static IDataContentContainer CreateDetailPageChart<T>(IAddressable address, T data)
            where T : IContentData

        {
            var components = address.Components;
            // The same rule with the WorkoutDetailChart component.
            var chartDetailAddress = components != null &&
                                     components.Contains("WorkoutDetailChart")
                ? address
                : address.WithComponent("WorkoutDetailChart");

            return new DetailPageDataGraphContainer<T>(chartDetailAddress, data);
        }
        
        public static IContentContainer CreateDetailPageVideo(IAddressable addr, VideoViewModel viewModel)
        {
            // Unlike the other detail helpers, this one uses the address exactly as given and
            // appends no component.
            return new DetailPageDataVideoContainer<VideoViewModel>(addr, viewModel);
        }

        public static SwimLanePresentationStyle ToPresentationStyle(this PresentationStyle style)
        {
            // Each contract style maps to the client style of the same name. Regular is never
            // produced here, and any unlisted value throws ArgumentOutOfRangeException.
            switch (style)
            {
                case PresentationStyle.Tiny:
                    return SwimLanePresentationStyle.Tiny;
                case PresentationStyle.Small:
                    return SwimLanePresentationStyle.Small;
                case PresentationStyle.SmallSquare:
                    return SwimLanePresentationStyle.SmallSquare;
                case PresentationStyle.Medium:
                    return SwimLanePresentationStyle.Medium;
                case PresentationStyle.MediumSquare:
                    return SwimLanePresentationStyle.MediumSquare;
                case PresentationStyle.Large:
                    return SwimLanePresentationStyle.Large;
                default:
                    throw new ArgumentOutOfRangeException(nameof(style), style, null);
            }
        }

        public static SwimLanePresentationStyle ToPresentationStyle(this CompositeContainerMetaData metaData)
        {
            // Null metadata yields Regular; otherwise the switch above applies and can throw for
            // an unmapped style.
            return metaData?.PresentationStyle.ToPresentationStyle() ?? SwimLanePresentationStyle.Regular;
        }

        public static ContentContainerMetaData ToMetaData(this CompositeContainerMetaData metaData)
        {
            // Null metadata stays null. A background is created only when BackgroundUrl is
            // non-null, and it keeps the metadata's blur flag.
            return metaData == null ? 
                null 
                : new ContentContainerMetaData(
                    metaData.Title, 
                    metaData.Description,
                    metaData.BackgroundUrl == null ? 
                        null
                        : new BackgroundImageViewModel(metaData.BackgroundUrl, 
                            BackgroundImageViewModel.BackgroundType.Dynamic, 
                            metaData.BlurBackground));
        }
    }
}
