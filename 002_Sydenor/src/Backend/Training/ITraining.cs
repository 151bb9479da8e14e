using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Timer;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Kinds of training states.
    /// </summary>
    public enum TrainingState
    {
        /// <summary>
        /// Training is prepared i.e. base data is known, but training is not running.
        /// E.g. user selected route on map (prepared state), but hasn't press Start button yet (running state)
        /// </summary>
        Prepared = 0,

        /// <summary>
        /// Training is running i.e. timers are counting and session is tracked (if selected so)
        /// </summary>
        Running = 1,

        /// <summary>
        /// Training is paused i.e. timers stopped counting but session is still tracked
        /// (if user continues riding after pause)
        /// </summary>
        Paused = 2,

        /// <summary>
        /// Training is finished. Final state of training object, training object cannot be re-used after.
        /// From finished state user can only exit the ride screen or review it.
        /// </summary>
        Finished = 3,
    }

    /// <summary>
    /// Serialised in camel case by the converter, for example "ergMode" and "simMode", so renaming
    /// a member changes the JSON value.
    /// </summary>
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum ResistanceControlMode
    {
        ErgMode = 0,
        SimMode = 1,
        VirtualGearsMode = 2,
    }

    public interface ITraining
    {
        Guid TrainingActivityLocalId { get; }
        Guid TrainingSessionId { get; }
        TrainingState State { get; }

        /// <summary>
        /// UTC time of start (when is switched to Running state)
        /// </summary>
        DateTime StartTimeUtc { get; }

        TrainingTimer Timer { get; }
        double Time { get; }
        double TotalTime { get; }
        double TotalPauseTime { get; }
        bool IsPrepared { get; }
        bool IsRunning { get; }
        bool IsPaused { get; }
        bool IsFinished { get; }
        bool InProgress { get; }

        CareerTrainingSession? CareerSession { get; }

        BikeDeviceSet DeviceSet { get; }
        bool UsedSimulators { get; }
        
        ActivityTrainingType TrainingType { get; }

        event Action<ITraining> StateChanged;

        /// <summary>
        /// Each transition returns a bool that reports whether it took place.
        /// </summary>
        bool Start();
        bool Pause();
        bool Resume();
        /// <summary>
        /// forceFlywheelStop is true by default.
        /// </summary>
        bool Finish(bool forceFlywheelStop = true);

        /// <summary>
        /// The list of pauses taken during the training.
        /// </summary>
        IReadOnlyCollection<Pause> Pauses { get; }
    }
}
