/*
 * Plain exception that only passes its message to the Exception base.
 */
using System;

namespace Sydenor.Backend.Event
{
    public class RaceTimeNotSynchronizedException : Exception
    {
        public RaceTimeNotSynchronizedException(string message) : base(message)
        {
        }
    }
}
