/*
 * Reports a finished runtime data poll with its interval and net rider count.
 */
using System;

namespace Sydenor.Backend.Multiplayer.Metrics
{
    public interface IPollMetrics
    {
        void PollRuntimeDataFinished(TimeSpan interval, int netRidersCount);
    }
}
