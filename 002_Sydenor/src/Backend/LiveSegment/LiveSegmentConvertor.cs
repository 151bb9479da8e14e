/*
 * Maps an API LiveSegmentItemData into the LiveSegmentItem model. Scalar fields are copied
 * directly, while locations, efforts and points go through private helpers. Points arrive as a
 * header of field names plus rows of doubles; each row is decoded by matching names to columns,
 * and the rows are sorted by distance. Efforts are sorted by time, and their type string is
 * normalised into EffortType. Null input is handled differently per part: missing points give an
 * empty list, missing efforts give null, and a location array shorter than two gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Common.Model;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.LiveSegment
{
    public static class LiveSegmentConvertor
    {
        public const string KomEffortTypeValue = "kom";
        public const string QomEffortTypeValue = "qom";
        public const string PrEffortTypeValue = "pr";
        
        public const string DistanceMetersFieldName = "distanceMeters";
        public const string PrTimeSecondsFieldName = "prTimeSeconds";
        public const string KomTimeSecondsFieldName = "komTimeSeconds";
        public const string QomTimeSecondsFieldName = "qomTimeSeconds";

        public static LiveSegmentItem Convert(LiveSegmentItemData dataItem)
        {
            return new LiveSegmentItem
            {
                SegmentId = dataItem.SegmentId,
                Name = dataItem.Name,
                Length = dataItem.Distance,
                Ascent = dataItem.Ascent,
                AverageGrade = dataItem.AverageGrade,
                Start = ConvertGpsLocation(dataItem.StartGpsLocation),
                End = ConvertGpsLocation(dataItem.EndGpsLocation),
                Efforts = ConvertEfforts(dataItem.Efforts),
                Points = ConvertPoints(dataItem.Points),
            };
        }

        private static List<LiveSegmentPoint> ConvertPoints(LiveSegmentPointItemData points)
        {
            if (points == null)
            {
                // Unlike ConvertEfforts, which returns null, a missing points block becomes an
                // empty list, so Points can be iterated without a null check.
                return new List<LiveSegmentPoint>();
            }

            // Every row is decoded against the same Fields header and then ordered by ascending
            // distance. For example, rows at 500, 0 and 250 m come out as 0, 250, 500.
            return points.Values
                .Select(pointsValue => ConvertPoint(pointsValue, points.Fields))
                .OrderBy(i => i.DistanceMeter)
                .ToList();
        }
        /// <summary>
        /// Value i of the row belongs to field name i. Unknown names are skipped, and fields not
        /// present keep their defaults. The row needs at least as many values as Fields has names,
        /// or the indexing throws.
        /// </summary>
        private static LiveSegmentPoint ConvertPoint(double[] pointsValue, string[] itemPointsFields)
        {
            var item = new LiveSegmentPoint();

            for (var i = 0; i < itemPointsFields.Length; i++)
            {
                switch (itemPointsFields[i])
                {
                    case DistanceMetersFieldName:
                        item.DistanceMeter = pointsValue[i];
                        break;
                    case PrTimeSecondsFieldName:
                        // FromSeconds accepts fractional seconds, so 12.5 becomes a 12.5-second
                        // TimeSpan; the KOM and QOM times below follow the same rule.
                        item.PrTime = TimeSpan.FromSeconds(pointsValue[i]);
                        break;
                    case KomTimeSecondsFieldName:
                        item.KomTime = TimeSpan.FromSeconds(pointsValue[i]);
                        break;
                    case QomTimeSecondsFieldName:
                        item.QomTime = TimeSpan.FromSeconds(pointsValue[i]);
                        break;
                }
            }

            return item;
        }

        private static List<LiveSegmentEffort> ConvertEfforts(List<LiveSegmentEffortItemData> itemEfforts)
        {
            if (itemEfforts == null)
            {
                // A null effort list is passed through as null rather than turned into an empty
                // list.
                return null;
            }
            
            // Ordered by ascending time, so the fastest effort comes first.
            return itemEfforts
                .Select(i => new LiveSegmentEffort
                {
                    Time = TimeSpan.FromSeconds(i.TimeSeconds),
                    Name = i.UserName,
                    Date = i.Date,
                    Type = ConvertEffortType(i.Type)
                })
                .OrderBy(e => e.Time)
                .ToList();
        }

        private static EffortType ConvertEffortType(string typeValue)
        {
            // Trimming and lower-casing make " KOM " match "kom". Null, empty or whitespace-only
            // input falls to Unknown, as does any unlisted value.
            var normalizedTypeValue = typeValue?.Trim().ToLower();
            if (string.IsNullOrEmpty(normalizedTypeValue))
            {
                return EffortType.Unknown;
            }

            switch (normalizedTypeValue)
            {
                case KomEffortTypeValue: 
                    return EffortType.Kom;
                case QomEffortTypeValue: 
                    return EffortType.Qom;
                case PrEffortTypeValue: 
                    return EffortType.Pr;
                default: 
                    return EffortType.Unknown;
            }
        }

        /// <summary>
        /// Reads the array as [latitude, longitude] and ignores extra elements. A null array, or
        /// one with fewer than two values, gives null.
        /// </summary>
        public static GpsLocation ConvertGpsLocation(double[] gpsLocation)
        {
            if (gpsLocation == null || gpsLocation.Length < 2)
            {
                return null;
            }
            
            return new GpsLocation
            {
                Latitude = gpsLocation[0],
                Longitude = gpsLocation[1]
            };
        }
    }
}
