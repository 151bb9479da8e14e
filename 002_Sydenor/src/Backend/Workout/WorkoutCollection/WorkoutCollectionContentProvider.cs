/*
 * Supplies workout-collection content containers to the content-provider framework. During setup
 * it registers factories for two workout-tab swimlanes, for global and user collections, plus a
 * container and a load-more handler for the collection detail page. Each factory calls the workout
 * manager and converts the results into container data. Detail and paging read the collection slug
 * and sort settings from the address, defaulting to descending order. Two refresh messages are
 * handled by publishing a container update for the matching address.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Workout.WorkoutCollection.Messages;
using Sydenor.Backend.Workout.WorkoutCollection.Model;
using Sydenor.Backend.Workout.Content;

namespace Sydenor.Backend.Workout.WorkoutCollection
{
    public class WorkoutCollectionContentProvider : SubContentProvider,IHandle<WorkoutCollectionsRefreshedMessage>,IHandle<WorkoutCollectionDetailRefreshedMessage>
    {
        /// <summary>
        /// Threshold of 10, passed to every browse, free-workout and show-more helper call on the
        /// swimlane lists.
        /// </summary>
        private const int WorkoutCollectionsThreshold = 10;
        private readonly IWorkoutManager workoutManager;

        public WorkoutCollectionContentProvider(IWorkoutManager workoutManager)
        {
            // A null manager fails at construction instead of on the first content request.
            this.workoutManager = workoutManager ?? throw new ArgumentNullException(nameof(workoutManager));
        }

        /// <summary>
        /// Registers the two tab swimlanes first, then the detail-page container and its load-more
        /// handler on the same page address.
        /// </summary>
        protected override void SetSupportedContent()
        {
            SetWorkoutTabSupportedContent();
            AddContainerSupport(
                AddressRegistry.DetailAddress.Collection.WorkoutCollection.Page,
                async (addr, _, ct) =>
                {
                    return await CreateCollectionDetailContentContainer(addr, ct);
                }
                );

            AddLoadMoreSupport(AddressRegistry.DetailAddress.Collection.WorkoutCollection.Page,
                async (addr, context, ct) =>
                {
                    return await LoadMoreCollectionAsync(addr, context, ct);
                });
        }

        private void SetWorkoutTabSupportedContent()
        {
            // When preload is false, no fetch runs and the swimlane is created with null content;
            // the preload flag is also passed on to the factory.
            AddContainerSupport(AddressRegistry.DashboardAddress.WorkoutTab.GlobalWorkoutCollectionSwimlane,
                async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(addr, I18n.Get("WorkoutsTabSwimLaneGlobalCollections"),
                    null, SwimLanePresentationStyle.MediumSquare,
                    preload ? await GetGlobalCollectionsAsync(addr, ct) : null, preload, false, null));


            AddContainerSupport(AddressRegistry.DashboardAddress.WorkoutTab.UserWorkoutCollectionSwimlane,
                async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(addr, I18n.Get("WorkoutsTabSwimLaneUserCollections"),
                    null, SwimLanePresentationStyle.MediumSquare,
                    preload ? await GetUserCollectionsAsync(addr, ct) : null, preload, false, null));
        }

        /// <summary>
        /// Converts the fetched global collections to containers, then appends browse, free-workout
        /// and show-more entries in that order, each with the threshold. Browse and show-more share
        /// one search-screen address.
        /// </summary>
        private async Task<List<IContentContainer>> GetGlobalCollectionsAsync(IAddressable address,
            CancellationToken ct = default)
        {
            var content = (await workoutManager.GetGlobalCollectionsAsync(ct)).ToContainerData(address);
            var searchWorkoutScreenAddress = new SearchWorkoutsScreenAddress();
            content.AddBrowseWorkouts(address, searchWorkoutScreenAddress, WorkoutCollectionsThreshold);
            content.AddFreeWorkout(address, WorkoutCollectionsThreshold);
            content.AddShowMore(address,null,searchWorkoutScreenAddress,WorkoutCollectionsThreshold);
            return content;
        }

        private async Task<List<IContentContainer>> GetUserCollectionsAsync(IAddressable address,
            CancellationToken ct = default)
        {
            // User collections get only a show-more entry, with no target screen address, unlike
            // the global list.
            var content = (await workoutManager.GetUserCollectionsAsync(ct)).ToContainerData(address);
            content.AddShowMore(address,null,null,WorkoutCollectionsThreshold);
            return content;
        }

        private async Task<CollectionDetailContainer> CreateCollectionDetailContentContainer(IAddressable address,
            CancellationToken ct = default)
        {
            // Rejects any address other than the detail page; GetCollectionContentAsync repeats
            // the same check.
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Collection.WorkoutCollection.Page))
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!");

            var data = await GetCollectionContentAsync(address, ct);

            // The first page of items is built as non-editable, whatever the collection's
            // IsEditable flag says; that flag travels in the metadata instead.
            var container = data.Workouts.ToContainerData(address, editable:false);

            // Metadata carries the name, description, background image, slug, editability, default
            // workout sort options, type and external flag.
            var metadata = new CollectionMetaData(data.WorkoutCollection.Name, data.WorkoutCollection.Description,
                new BackgroundImageViewModel(data.WorkoutCollection.ImageUrl),
                data.WorkoutCollection.Slug, data.WorkoutCollection.IsEditable, SortSettingsOptions.DefaultWorkoutSortSettings, data.WorkoutCollection.CollectionType, data.WorkoutCollection.IsExternal);
            

            return new CollectionDetailContainer(address, container, metadata);
        }

        private async Task<IReadOnlyList<IContentContainer>> LoadMoreCollectionAsync(
            IAddressable address,
            ILoadMoreContext loadMore,
            CancellationToken ct = default)
        {
            // Only range-based paging is supported, and any other context type throws.
            if (loadMore is not RangeLoadMoreContext rangeLoadMore)
            {
                throw new ArgumentException($"The load more context is not supported: {loadMore}!");
            }

            // Slug and sort are read the same way as in GetCollectionContentAsync, so later pages
            // follow the first page's order; Offset and Limit go to the manager unchanged.
            var slug = address.GetParameter("collection-slug");
            var (searchField, sortOrder) =
                address.GetSortSettings(defaultSortorder: SortOrder.Descending);

            var content = await workoutManager.GetNextCollectionWorkoutsAsync(slug,
                rangeLoadMore.Offset,
                rangeLoadMore.Limit,
                searchField,
                sortOrder,
                ct);

            return content.ToContainerData(address, editable:false);
        }

        /// <summary>
        /// Returns the manager's result directly, and the declared type allows null.
        /// </summary>
        private async Task<WorkoutCollectionDetail?> GetCollectionContentAsync(IAddressable address,
            CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Collection.WorkoutCollection.Page))
                throw new ArgumentException(
                    $"The data fetch method does not support given address: {address}!");

            var slug = address.GetParameter("collection-slug");
            var (searchField, sortOrder) =
                address.GetSortSettings(defaultSortorder: SortOrder.Descending);

            var collection = await workoutManager.GetCollectionDetailAsync(slug, searchField, sortOrder, ct);

            return collection;
        }

        void IHandle<WorkoutCollectionsRefreshedMessage>.Handle(WorkoutCollectionsRefreshedMessage message)
        {
            // Null messages are ignored.
            if (message == null)
            {
                return;
            }

            // The collections key from the message becomes the container address that is
            // refreshed.
            var screenAddress = new ContentContainerAddress(message.CollectionsKey);
            PublishContainerUpdateMessage(screenAddress);
        }

        void IHandle<WorkoutCollectionDetailRefreshedMessage>.Handle(WorkoutCollectionDetailRefreshedMessage message)
        {
            if (message == null)
            {
                return;
            }

            // Only the slug is used here; the message's type and count-changed fields are not
            // read.
            var screenAddress = new CollectionDetailScreenAddress(message.CollectionSlug);
            PublishContainerUpdateMessage(screenAddress);
        }
    }
}
