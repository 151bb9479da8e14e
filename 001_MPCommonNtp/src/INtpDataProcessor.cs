/*
 * Contract that reduces per-server offset readings to one millisecond value.
 */
using System.Collections.Generic;

namespace MPCommon.Ntp
{
    public interface INtpDataProcessor
    {
        double Process(List<NtpResponseDetail> packets);
    }
}
