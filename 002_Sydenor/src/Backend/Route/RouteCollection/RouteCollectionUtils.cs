/*
 * Maps route collection types to translation keys and to editability, and builds the slugs for
 * favourite and local collections. The name and description lookups return null for types without
 * a key, which callers take as the signal to use the backend text.
 */
using System;
using Sydenor.Backend.ContentProvider.Collection;
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Route.RouteCollection
{
    /// <summary>
    /// Utils for route collections.
    /// </summary>
    public static class RouteCollectionUtils
    {
        public const string LocalCollectionPrefix = "local_";

        /// <summary>
        /// Built from the enum member name, giving the prefix followed by "Downloaded"; IsLocal
        /// recognises it through that prefix.
        /// </summary>
        public const string DownloadedCollectionSlug = LocalCollectionPrefix + nameof(RouteCollectionType.Downloaded);

        /// <summary>
        /// Get favourite slug.
        /// </summary>
        public static string GetFavouriteSlug(string firebaseUid)
        {
            // The slug format is defined by ContentCollectionUtils; this method only supplies the
            // firebase uid and the "favourite" name.
            return ContentCollectionUtils.GetCollectionSlug(firebaseUid, "favourite");
        }

        /// <summary>
        /// Translated collection names.
        /// </summary>
        public static string GetCollectionName(RouteCollectionType collectionType)
        {
            var key = collectionType switch
            {
                RouteCollectionType.Favourite  => "CollectionNameFavourites",
                RouteCollectionType.Created    => "CollectionNameCreated",
                RouteCollectionType.Downloaded => "CollectionNameDownloaded",
                RouteCollectionType.Unfinished => "CollectionNameUnfinished",
                RouteCollectionType.Challenge  => "CollectionNameChallenges",
                _                              => null
            };

            // Types without a case here return null without a translation lookup.
            return key == null ? null : I18n.Get(key);
        }

        /// <summary>
        /// Translated collection descriptions.
        /// </summary>
        public static string GetCollectionDescription(RouteCollectionType collectionType)
        {
            // Created has a name key but no description key, so its description comes back null.
            var key = collectionType switch
            {
                RouteCollectionType.Favourite  => "CollectionDescriptionFavourites",
                RouteCollectionType.Downloaded => "CollectionDescriptionDownloaded",
                RouteCollectionType.Unfinished => "CollectionDescriptionUnfinished",
                RouteCollectionType.Challenge  => "CollectionDescriptionChallenges",
                _                              => null
            };

            return key == null ? null : I18n.Get(key);
        }

        /// <summary>
        /// Check if collection can be deleted.
        /// </summary>
        public static bool IsCollectionEditable(RouteCollectionType collectionType)
        {
            // Only Unfinished and Downloaded return true; every other type, including Favourite
            // and Created, returns false.
            return collectionType switch
            {
                RouteCollectionType.Unfinished => true,
                RouteCollectionType.Downloaded => true,
                _                              => false
            };
        }

        /// <summary>
        /// Checks if the passed collection slug is a local one.
        /// </summary>
        public static bool IsLocal(string collectionSlug)
        {
            // A case-insensitive substring test, not a prefix check, so "LOCAL_x" and "a_local_b"
            // both count as local; a null slug throws NullReferenceException.
            return collectionSlug.Contains(LocalCollectionPrefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
