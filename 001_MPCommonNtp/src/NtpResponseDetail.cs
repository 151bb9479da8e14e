/*
 * One server reply's clock offset, precision and timestamps, copied out by the synchronizer.
 */
using System;

namespace MPCommon.Ntp
{
    public class NtpResponseDetail
    {
        public TimeSpan Offset { get; set; }
        public int Precision { get; set; }
        public DateTime? TransmitTimestamp { get; set; }
        public DateTime? ReceiveTimestamp { get; set; }
    }
}
