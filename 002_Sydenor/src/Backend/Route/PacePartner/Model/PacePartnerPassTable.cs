/*
 * Builds pass metadata from a contract table where row i stands for the power-to-weight value
 * Start + i * Step, and whose first two entries are average speed and time in seconds; lookup
 * returns the pass nearest a requested value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArApp.Bff.Model.Response;
using UnityEngine;

namespace Sydenor.Backend.Route.PacePartner.Model
{
    public class PacePartnerPassTable
    {
        public PacePartnerPassTable(PacePartnerContractData data)
        {
            var list = new List<PacePartnerPassMetaData>();
            if (data?.Data != null)
            {
                for (int i = 0; i < data.Data.Length; i++)
                {
                    var item = data.Data[i];
                    if (item is { Length: >= 2 })
                    {
                        var averageSpeed = item[0];
                        var averageTimeSeconds = item[1];

                        // E.g. Start 1.0, Step 0.1 and i = 3 give 1.3, which goes into BaseUrl as
                        // "1.3" with a dot in any culture; a skipped null or short row does not
                        // shift the indices of later rows.
                        var wkg = (float)(data.Start + i * data.Step);
                        var timeSeriesUrl = string.Format(data.BaseUrl,
                            wkg.ToString("F1", CultureInfo.InvariantCulture));

                        list.Add(new PacePartnerPassMetaData(wkg, (float)averageSpeed, (float)averageTimeSeconds, 
                            timeSeriesUrl));
                    }
                }
            }
            Passes = list;
        }

        public bool IsEmpty => Passes.Count == 0;

        public IReadOnlyList<PacePartnerPassMetaData> Passes { get; }

        /// <summary>
        /// Stable ordering keeps the earlier pass on ties; an empty table returns null.
        /// </summary>
        public PacePartnerPassMetaData GetClosestPass(float wkg)
        {
            return Passes
                .OrderBy(p => Mathf.Abs(p.WeightedPower - wkg))
                .FirstOrDefault();
        }
    }
}
