/*
 * Converts live segment contract data into the app's segment models. A null top-level or item
 * contract yields null; the top-level premium flag is true only when the Strava connection equals
 * Connected.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.User.Subscription.Model;
using PeldaRia.Analytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.Backend.TrialChallenge.Model
{
    public static class TrialChallengeContractDataExtensions
    {
        /// <summary>
        /// Each segment is mapped through the private overload below, so a null entry in Segments
        /// becomes a null entry in the result list.
        /// </summary>
        public static LiveSegmentsInfoData FromContractData(this LiveSegmentContractData contractData)
        {
            if (contractData == null)
                return null;

            return new LiveSegmentsInfoData()
            {
                IsPremiumUser = contractData.StravaConnection == StravaConnectionType.Connected,
                Segments = contractData.Segments.Select(FromContractData).ToList()
            };
        }
        
        /// <summary>
        /// Copies the segment fields one to one, builds a new effort list, and wraps the point
        /// values and fields in a new points object.
        /// </summary>
        private static LiveSegmentItemData FromContractData(this LiveSegmentItemContractData contractData)
        {
            if (contractData == null)
                return null;

            // Map the Efforts property from Contract Data to Efforts property in LiveSegmentItemData
            var liveSegmentEffortItemData = new LiveSegmentItemData()
            {
                SegmentId = contractData.SegmentId,
                Name = contractData.Name,
                Distance = contractData.Distance,
                ElevationDifference = contractData.ElevationDifference,
                Ascent = contractData.Ascent,
                AverageGrade = contractData.AverageGrade,
                StartGpsLocation = contractData.StartGpsLocation,
                EndGpsLocation = contractData.EndGpsLocation,
                Efforts = contractData.Efforts?.Select(effort => new LiveSegmentEffortItemData()
                {
                    Type = effort.Type,
                    TimeSeconds = effort.TimeSeconds,
                    UserName = effort.UserName,
                    Date = effort.Date
                }).ToList() ?? new List<LiveSegmentEffortItemData>(),
                Points = new LiveSegmentPointItemData()
                {
                    Values = contractData.Points.Values,
                    Fields = contractData.Points.Fields
                },
            };
            
            return liveSegmentEffortItemData;
        }
    }
}
