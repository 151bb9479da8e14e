using System;

namespace Sydenor.Backend
{
    /// <summary>
    /// Base of the errors the back end layer raises.
    /// </summary>
    public class BackendException : Exception
    {
        public BackendException()
        {
        }

        public BackendException(string message) : base(message)
        {
        }

        public BackendException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
