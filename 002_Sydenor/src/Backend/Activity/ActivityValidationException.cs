/*
 * An exception whose message comes with a Severity, which is Error unless the caller passes
 * another value.
 */
using System;
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity
{
    public class ActivityValidationException : Exception
    {
        public ActivityValidationException(string message, Severity severity = Severity.Error) : base(message)
        {
            Severity = severity;
        }

        public Severity Severity { get; }
    }
}
