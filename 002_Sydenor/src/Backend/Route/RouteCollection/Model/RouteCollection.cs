/*
 * Holds two models built from backend contracts: a route collection's summary (name, slug, type,
 * item count, thumbnails) and a detail that pairs this summary with its route overviews. Each has
 * a contract constructor and a field-by-field constructor for values built elsewhere. The detail's
 * contract constructor passes its own contract to the summary's constructor, so the detail
 * contract must be accepted where a collection contract is expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Model;
using PeldaRia.Utils;
using RouteThumbnails = Sydenor.Backend.Route.Model.RouteThumbnails;

namespace Sydenor.Backend.Route.RouteCollection.Model
{
    /// <summary>
    /// Collection data model.
    /// </summary>
    public class RouteCollection
    {
        public string Name { get; }
        public string Slug { get; }
        public RouteCollectionType CollectionType { get; }
        public bool IsEditable { get; }

        public int ItemsCount { get; }
        public RouteThumbnails Thumbnails { get; }
        public string IconUrl { get; }
        public string Description { get; }

        /// <summary>
        /// Constructor from contract.
        /// </summary>
        public RouteCollection(RouteCollectionContractData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(
                    nameof(container),
                    $"RouteCollection cannot be created because {nameof(container)} is null.");
            }

            // A type string that is not recognised becomes Unknown instead of throwing; case and
            // surrounding spaces are ignored.
            CollectionType = EnumUtils<RouteCollectionType>.Convert(
                container.CollectionType,
                RouteCollectionType.Unknown,
                ignoreCase: true,
                trim: true);
            Name = container.Name;
            Slug = container.Slug;
            IsEditable = container.IsEditable;
            // IconUrl is not copied from the contract and stays null on this path.
            Thumbnails = new RouteThumbnails(container.Thumbnails);
            ItemsCount = container.ItemsCount;
            Description = container.Description;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteCollection(
            string name,
            string slug,
            RouteCollectionType collectionType,
            bool isEditable,
            int itemsCount,
            RouteThumbnails thumbnails,
            string iconUrl = null)
        {
            Name = name;
            Slug = slug;
            CollectionType = collectionType;
            IsEditable = isEditable;
            ItemsCount = itemsCount;
            Thumbnails = thumbnails;
            // Description is left null by this constructor.
            IconUrl = iconUrl;
        }
    }

    /// <summary>
    /// Stored collection with routes.
    /// </summary>
    public class RouteCollectionDetail
    {
        /// <summary>
        /// Storage for routes.
        /// </summary>
        public IReadOnlyList<RouteOverview> Routes { get; }

        /// <summary>
        /// Summary of the collection whose routes are listed in Routes.
        /// </summary>
        public RouteCollection RouteCollection { get; }

        /// <summary>
        /// Constructor from contract.
        /// </summary>
        public RouteCollectionDetail(RouteCollectionDetailContractData container)
        {
            // A null Routes list raises an exception here, before the summary is created.
            Routes = container.Routes.Select(
                    (RouteContractData routeData) =>
                    {
                        return new RouteOverview(routeData);
                    })
                .ToList();

            RouteCollection = new RouteCollection(container);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteCollectionDetail(IReadOnlyList<RouteOverview> routes, RouteCollection routeCollection)
        {
            // Both arguments are required; the list reference is stored as given.
            Routes = routes ?? throw new ArgumentNullException(nameof(routes));
            RouteCollection = routeCollection ?? throw new ArgumentNullException(nameof(routeCollection));
        }
    }
}
