/*
 * Builds the collection detail screen address, whose parameters hold the collection slug and type,
 * an optional workout id and any sort settings. The private parameterless constructor exists only
 * for Any, which carries no parameters.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Containers;
using Sydenor.Backend.Sort;

namespace Sydenor.Backend.ContentProvider
{
    public class CollectionDetailScreenAddress : BaseScreenAddress
    {
        public const string CollectionSlugParamName = "collection-slug";
        public const string CollectionTypeParamName = "collection-type";
        public const string WorkoutSelectionParamName = "workout-id";

        public string CollectionSlug { get; }
        
        public string WorkoutSelectionId { get; }

        private CollectionDetailScreenAddress()
            : base(ScreenType.CollectionDetailScreen, AddressParameters.Empty)
        {
            // Keep this constructor private to prevent using it outside of 'Any' instance,
            // in order to prevent possibly wrong configuration use of the address.

            // Useful for templates identified by component path only.
        }

        public CollectionDetailScreenAddress(
            string collectionSlug,
            string collectionType,
            SortSettings? sortSettings = null,
            string workoutSelectionId = null)
            : base(ScreenType.CollectionDetailScreen, new Func<AddressParameters>(() =>
            {
                // The parameters are built in an immediately invoked lambda because the optional
                // workout id needs an if, which a base-call argument cannot hold. A null slug or
                // type throws from the builder, and a sort parameter named like one of these keys
                // throws from Merge.
                var builder = AddressParameters.Builder()
                    .Add(CollectionSlugParamName, collectionSlug)
                    .Add(CollectionTypeParamName, collectionType);
                if (!string.IsNullOrEmpty(workoutSelectionId))
                {
                    builder.Add(WorkoutSelectionParamName, workoutSelectionId);
                }
                return builder
                    .Build()
                    .Merge(sortSettings?.ToContainerAddressParams() ?? AddressParameters.Empty);
            })())
        {
            // collectionType goes only into the parameters; no property keeps it.
            CollectionSlug = collectionSlug;
            WorkoutSelectionId = workoutSelectionId;
        }

        public static readonly CollectionDetailScreenAddress Any = new CollectionDetailScreenAddress();
    }
}
