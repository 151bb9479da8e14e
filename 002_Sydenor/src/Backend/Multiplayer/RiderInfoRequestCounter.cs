/*
 * Rate-limits rider info requests per peer id to one every five seconds, measured on the injected
 * clock.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Multiplayer
{
    public class RiderInfoRequestCounter : IRiderInfoRequestCounter, IDisposable
    {
        private readonly IClock clock;
        private static readonly TimeSpan MinRequestInterval = TimeSpan.FromSeconds(5);

        private readonly Dictionary<int, TimeSpan> requests = new Dictionary<int, TimeSpan>();

        public RiderInfoRequestCounter(IClock clock)
        {
            this.clock = clock;
        }

        /// <summary>
        /// The first call for a peer always succeeds; later calls succeed only once 5 s have passed
        /// since the last allowed call, because denied calls keep the old timestamp. Calls at 0, 3,
        /// 5 and 7 s give true, false, true, false.
        /// </summary>
        public bool CanRequestRiderInfo(int peerId)
        {
            var now = clock.Now;
            if (!requests.TryAdd(peerId, now))
            {
                if (now - requests[peerId] >= MinRequestInterval)
                {
                    requests[peerId] = now;
                    return true;
                }

                return false;
            }

            return true;
        }

        public void Dispose()
        {
            requests.Clear();
        }
    }
}
