/*
 * Tracks one route's favourite state on the detail page and toggles it on click. Clicked sends
 * analytics, fires the add or remove request without awaiting it, flips the local flag and marks a
 * change. The view polls UpdateButtonStateIfChanged, which reports each change once. SetRoute must
 * run before Clicked.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteCollection;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Sys.RemoteAnalytics;
using UnityEngine;

namespace Sydenor.UI.Route.Content.ControlComponents
{
    public class FavoritesControlComponent : MonoBehaviour
    {
        private const string FavoriteInteraction = "favorite";

        private RouteDetailViewModel route;
        private IRouteCollectionManager routeCollectionManager;
        private IUiAnalyticsManager uiAnalyticsManager;

        private bool isFavorite;
        private bool changed;

        private void Awake()
        {
            routeCollectionManager = IoC.Get<IRouteCollectionManager>()
                ?? throw new Exception("IRouteCollectionManager not provided by IoC!");
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
        }
        
        public void SetRoute(RouteDetailViewModel route)
        {
            this.route = route;
            // Seeds the local flag from the model; after this it changes only through Clicked.
            isFavorite = route.IsFavourite;
        }

        public void Clicked()
        {
            // The value sent names the new state: "off" when the route is currently a favourite.
            uiAnalyticsManager.SendInteraction(this, FavoriteInteraction, isFavorite ? "off" : "on");

            if (isFavorite)
            {
                routeCollectionManager.RemoveFromFavouriteAsync(route.Id).AsyncCall();
            }
            else
            {
                routeCollectionManager.AddToFavouriteAsync(route.Id).AsyncCall();
            }
            
            // The flag flips right away, without waiting on the request's result.
            isFavorite = !isFavorite;
            changed = true;
        }

        public bool UpdateButtonStateIfChanged(out bool isFavorite)
        {
            // The out value is set before any early return, so forced callers still receive the
            // current state.
            isFavorite = this.isFavorite;

            if (route == null)
            {
                return false;
            }
            if (!changed)
            {
                return false;
            }
            // Clearing the flag makes each click report true only once.
            changed = false;
            return true;
        }
    }
}
