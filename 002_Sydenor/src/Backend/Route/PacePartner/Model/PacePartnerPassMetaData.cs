using System;

namespace Sydenor.Backend.Route.PacePartner.Model
{
    /// <summary>
    /// Client side representation of pace partner pass.
    /// </summary>
    public class PacePartnerPassMetaData
    {
        /// <summary>
        /// Weighted power to athlete's weight (WKG).
        /// </summary>
        public float WeightedPower { get; }

        /// <summary>
        /// Average Speed (meters/second) to save a bit of bandwidth.
        /// </summary>
        public float AverageSpeed { get; }

        /// <summary>
        /// Estimated time in seconds for the pass.
        /// </summary>
        public TimeSpan Eta { get; }

        /// <summary>
        /// Base url to final pace partner pass data source.
        /// </summary>
        public string TimeseriesUrl { get; }

        public PacePartnerPassMetaData(float wkg, float averageSpeed, float estimatedTimeSeconds, string timeseriesUrl)
        {
            WeightedPower = wkg;
            AverageSpeed = averageSpeed;
            // Example: 125.5 seconds gives a TimeSpan of 2 minutes 5.5 seconds.
            Eta = TimeSpan.FromSeconds(estimatedTimeSeconds);
            TimeseriesUrl = timeseriesUrl;
        }
    }
}
