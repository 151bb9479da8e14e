using System;

namespace PeldaRia.Logging
{
    /// <summary>
    /// An exception that the engine reported as unhandled, logged as an exception object.
    /// </summary>
    public class UnityUnhandledException : Exception
    {
        public UnityUnhandledException(string message) : base(message)
        {
        }
    }
}
