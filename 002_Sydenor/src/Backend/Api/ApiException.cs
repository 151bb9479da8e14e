/*
 * Base exception for API failures; ApiOperation wraps network, cancellation, timeout, OAuth and
 * unknown errors in it or its subclasses.
 */
using System;

namespace Sydenor.Backend.Api {
    /// <summary>
    /// Represents API exceptions
    /// </summary>
    public class ApiException : BackendException {
        public ApiException() {}

        public ApiException(string message) : base(message) {}

        public ApiException(string message, Exception innerException) : base(message, innerException) {}
    }
}
