using System;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Represents Network error API exceptions
    /// </summary>
    public class ApiNetworkException : ApiException
    {
        public ApiNetworkException(string message) : base(message) {}

        public ApiNetworkException(string message, Exception innerException) : base(message, innerException) {}
    }
}
