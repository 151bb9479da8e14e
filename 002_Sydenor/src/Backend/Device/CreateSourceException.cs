using System;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Stored source data that cannot be made into a source.
    /// </summary>
    public class CreateSourceException : System.Exception
    {
        public CreateSourceException(string message) : base(message)
        {
        }
    }
}
