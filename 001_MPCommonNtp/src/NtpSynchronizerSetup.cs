/*
 * Holds the settings a synchronizer run reads; outside this assembly only
 * NtpSynchronizerSetupBuilder.Build creates it, after validating the values.
 */
using System;

namespace MPCommon.Ntp
{
    public class NtpSynchronizerSetup
    {
        internal NtpSynchronizerSetup()
        {
            
        }

        public string[] NtpServers { get; set; }
        
        public uint RequestCount { get; set; }
        
        public uint MinimalResponsesCount { get; set; }
        
        public TimeSpan Timeout { get; set; }
        
        public TimeSpan ResponseWaitTime { get; set; }
    }
}
