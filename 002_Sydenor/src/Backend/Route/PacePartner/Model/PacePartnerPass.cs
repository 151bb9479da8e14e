/*
 * Decodes a packed string with EncoderUtils.FromBase64GzipString into JSON, then parses it into a
 * map from each attribute to its list of sample values for one pace partner pass.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.Backend;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route.PacePartner.Model
{
    /// <summary>
    /// Model for a pace partner pass.
    /// </summary>
    public sealed class PacePartnerPass
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public Dictionary<SydenorAttribute, List<double>> Timeseries { get; set; }

        /// <summary>
        /// Constructor from pace partner pass contract.
        /// </summary>
        public PacePartnerPass(string timeSeriesZipped)
        {
            // A decoding or parsing failure is logged as a warning and not rethrown, so Timeseries
            // stays null and callers must check it.
            try
            {
                var timeSeriesJsons = EncoderUtils.FromBase64GzipString(timeSeriesZipped);
                Timeseries = JsonUtils.ToObject<Dictionary<SydenorAttribute, List<double>>>(timeSeriesJsons);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to deserialize pace partner pass data");
            }
        }
    }
}
