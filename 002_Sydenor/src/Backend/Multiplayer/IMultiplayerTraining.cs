/*
 * Multiplayer view of a training: main rider, prepared, paused and finished flags, optional career
 * level, reality level, trainer type and ride mode. The out variance lets a training typed on a
 * derived rider be used as one typed on IMultiplayerRider.
 */
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Multiplayer
{
    public interface IMultiplayerTraining<out TMainRider> where TMainRider : IMultiplayerRider
    {
        TMainRider MainRider { get; }
        bool IsPrepared { get; }
        bool IsPaused { get; }
        bool IsFinished { get; }
        int? CurrentCareerLevelIndex { get; }
        double RealityLevel { get; }

        MPCommon.Messages.TrainerType GetTrainerType();
        MPCommon.Messages.MpRideMode GetRideMode();
    }
}
