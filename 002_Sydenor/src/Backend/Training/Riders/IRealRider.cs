using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// The user's own rider: its samples are kept over the whole activity and split into laps.
    /// </summary>
    public interface IRealRider : IRider
    {
        bool UsedSimulators { get; }
        IReadOnlyList<Lap> Laps { get; }
        ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute);
        Lap Lap(double movingTime, double elapsedTime);
        void Finish(double time);
        CareerTrainingSession CareerSession { get; }
        void ResetMovingAverageStats(Func<int, bool> window);
    }
}
