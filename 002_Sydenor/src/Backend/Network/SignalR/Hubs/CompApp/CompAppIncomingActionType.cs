/*
 * Incoming CompApp action kinds: session start and flow control, power and target adjustments,
 * control mode, laps, position, camera modes, GUI, dialogs, snapshots, FTP, kudos, rating,
 * favourites, gears and pace partners. Values are not set, so they follow position: Start is 4
 * because the four specific start actions precede it. Inserting a member shifts every later value.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum CompAppIncomingActionType
    {
        StartEvent,
        StartTraining,
        StartWorkout,
        StartControlWorkout,
        Start,
        EndWarmup,
        EndCooldown,
        Resume,
        Pause,
        Stop,
        SkipInterval,
        IncreasePower,
        DecreasePower,
        ResetPower,
        SetTargetValue,
        SwitchControlMode,
        CreateLap,
        ChangePosition,
        CloseSummary,
        SetCameraModeAutoPanorama,
        SetCameraModeRearView,
        SetCameraModeFrontView,
        ToggleGui,
        DialogAction,
        TakeSnapshot,
        ToggleSaveFtp,
        SendKudos,
        SelectSnapshots,
        Rate,
        ToggleFavourite,
        SetGearIndex,
        PacePartnerAdd,
        PacePartnerRemove,
        PacePartnerAdjust,
        PacePartnerGroupIncrease,
        PacePartnerGroupDecrease
    }
}
