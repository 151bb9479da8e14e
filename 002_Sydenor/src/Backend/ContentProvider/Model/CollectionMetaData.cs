/*
 * Metadata for a content collection, layered on the container metadata's title, description and
 * background. Every constructor argument is optional, so callers name only what they need, as
 * GetSwimLaneDetailAsync does with title, slug and tile style. Remote action contracts are
 * converted into runtime actions when the object is built.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Basic;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Sys;

namespace Sydenor.Backend.ContentProvider.Model
{
    public sealed class CollectionMetaData : ContentContainerMetaData
    {
        public SwimLanePresentationStyle TileStyle { get; }
        public string Slug { get; }
        
        public bool   IsEditable { get; }
        /// <summary>
        /// Only a null slug means not external, so an empty string still counts as external.
        /// </summary>
        public bool   IsExternal => ExternalProviderSlug != null;
        public string ExternalProviderSlug { get; }

        public string CollectionType { get; }

        public SortSettingsOptions SortOptions { get; }

        public List<RemoteAppAction> CollectionControls { get; }

        /// <summary>
        /// Slug and collection type default to empty strings rather than null, while the external
        /// slug defaults to null, leaving IsExternal false unless one is given.
        /// </summary>
        public CollectionMetaData(string                      title = null,
                                  string                      description = null,
                                  BackgroundImageViewModel    background = null,
                                  string                      slug = "",
                                  bool                        isEditable = false,
                                  SortSettingsOptions         sortOptions = null,
                                  string                      collectionType = "",
                                  string                      externalProviderSlug = null,
                                  List<RemoteAppActionContractData> collectionControls = null,
                                  SwimLanePresentationStyle   tileStyle = SwimLanePresentationStyle.Medium) : base(title, description, background)
        {
            Slug = slug;
            IsEditable = isEditable;
            ExternalProviderSlug = externalProviderSlug;
            TileStyle = tileStyle;
            SortOptions = sortOptions;
            CollectionType = collectionType;
            // Each contract entry becomes a RemoteAppAction, and a null list yields an empty one,
            // so CollectionControls is never null.
            CollectionControls =
                collectionControls?.Select(x => new RemoteAppAction(x)).ToList()
                ?? new List<RemoteAppAction>();

        }
    }
}
