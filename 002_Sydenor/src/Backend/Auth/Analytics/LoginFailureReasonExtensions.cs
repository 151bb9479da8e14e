using System;

namespace Sydenor.Backend.Auth.Analytics
{
    /// <summary>
    /// The reason sent with a failed login or sign-up event: the exception's type and message, on
    /// one line.
    /// </summary>
    public static class LoginFailureReasonExtensions
    {
        public static string ToAnalyticReasonMessage(this Exception exception)
        {
            if (exception == null)
                return null;
            var message = exception.Message?.Replace('\r', ' ').Replace('\n', ' ').Trim();
            return string.IsNullOrEmpty(message) ? exception.GetType().Name : $"{exception.GetType().Name}: {message}";
        }
    }
}
