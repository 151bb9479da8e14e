using System.Collections.Generic;
using System.Linq;

namespace MPCommon.Ntp
{
    public class BasicNtpDataProcessor : INtpDataProcessor
    {
        /// <summary>
        /// Returns the combined clock offset in milliseconds; 0 when the list is null or empty.
        /// </summary>
        public double Process(List<NtpResponseDetail> offsets)
        {
            double response = 0;
            
            if (offsets == null || offsets.Count == 0)
            {
                return response;
            }

            if (offsets.Count == 1) // only one server responded
            {
                response = offsets.First().Offset.TotalMilliseconds;
            }
            else if (offsets.Count == 2) // only two servers responded
            {
                // With two values there is nothing to trim, so both are averaged.
                response = offsets.Select(o => o.Offset.TotalMilliseconds).Average();
            }
            else // more than two servers responded
            {
                // Trims one lowest and one highest offset, e.g. offsets 5, 8, 9, 40 ms average 8
                // and 9 to 8.5 ms.
                response = offsets.OrderBy(o => o.Offset).Skip(1).Take(offsets.Count - 2) // drop first and last
                    .Select(o => o.Offset.TotalMilliseconds).Average();                // result as an average of everything except first and last 
            }

            return response;
        }
    }
}
