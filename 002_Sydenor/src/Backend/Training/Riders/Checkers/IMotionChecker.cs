using System;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    /// <summary>
    /// Tells whether the user is riding; CheckActivity is called every frame.
    /// </summary>
    public interface IMotionChecker
    {
        bool IsActive { get; }
        bool IsLongInactive { get; }
        Action<bool> ActivityChangedAction { get; set; }
        void CheckActivity();
        void Reset(bool active);
    }
}
