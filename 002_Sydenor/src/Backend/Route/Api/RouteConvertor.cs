/*
 * Extension methods that copy backend route contracts into the app's route models, field by field.
 * Null input is handled per method: geometry points give an empty array and video sets an empty
 * list. Route collections and tag groups give null, and a tag group with null tags gets an empty
 * tag array. ToRouteOverview passes its contract straight to the RouteOverview constructor without
 * a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Api
{
    public static class RouteConvertor
    {
        public static RouteGeometryPointData[] ToRouteGeometryPointData(this IEnumerable<RouteGeometryPointContractData> points)
        {
            if (points == null)
            {
                return Array.Empty<RouteGeometryPointData>();
            }
            
            return points.Select(p => new RouteGeometryPointData
            {
                Latitude = p.Latitude,
                Longitude = p.Longitude,
                Distance = p.Distance,
                Altitude = p.Altitude
            }).ToArray();
        }


        public static List<RouteVideoSetData> ToVideoSet(this IEnumerable<RouteVideoSetContractData> data)
        {
            if (data == null)
            {
                return new List<RouteVideoSetData>();
            }

            return data.Select(set => new RouteVideoSetData
            {
                Url = set.Url,
                IsOpticalFlow = set.IsOpticalFlow,
                Quality = set.Quality,
                SizeBytes = set.SizeBytes
            }).ToList();
        }

        public static IReadOnlyList<RouteCollection.Model.RouteCollection> ToRouteCollections(this IEnumerable<RouteCollectionContractData> routeCollectionsData)
        {
            if (routeCollectionsData ==  null)
            {
                return null;
            }
            
            // Each contract item is handed whole to the RouteCollection constructor, so the field
            // mapping for collections lives there.
            return routeCollectionsData.Select(x => new RouteCollection.Model.RouteCollection(x)).ToList();
        }

        public static RouteOverview ToRouteOverview(this RouteContractData data)
        {
            return new RouteOverview(data);
        }

        public static IReadOnlyList<RouteTagGroupData> ToRouteTags(this List<TagsContractData> data)
        {
            if (data ==  null)
            {
                return null;
            }
            
            return data.Select(set => new RouteTagGroupData
            {
                Name = set.Name,
                Slug = set.Slug,
                Tags = set.Tags?.Select(x => new RouteTagData{Name = x.Name, Slug = x.Slug }).ToArray() ?? Array.Empty<RouteTagData>()
            }).ToList().AsReadOnly();
        }
    }
}
