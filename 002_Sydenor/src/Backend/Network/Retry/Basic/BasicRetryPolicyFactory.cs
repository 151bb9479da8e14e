/*
 * Creates retry policies from a setup. Only the linear type is supported; any other type throws
 * NotSupportedException. Each policy hands out fresh controllers that count attempts on their own,
 * and each wait grows by the configured delay per attempt.
 */
using System;

namespace Sydenor.Backend.Network.Retry.Basic
{
    public class BasicRetryPolicyFactory : IRetryPolicyFactory
    {
        public IRetryPolicy GetRetryPolicy(RetrySetup setup) => setup.Type switch
        {
            RetryType.Linear => new LinearRetryPolicy(setup),
            _ => throw new NotSupportedException($"Retry type {setup.Type}")
        };
    }

    public class LinearRetryPolicy : IRetryPolicy
    {
        private readonly RetrySetup setup;

        public LinearRetryPolicy(RetrySetup setup)
        {
            this.setup = setup;
        }

        /// <summary>
        /// Returns a new controller on every call, so each retry sequence starts again at attempt
        /// 0.
        /// </summary>
        public IRetryController GetRetryController() => new LinearRetryController(setup);

        private class LinearRetryController : IRetryController
        {
            private readonly RetrySetup setup;

            public int CurrentAttempt { get; private set; }

            public LinearRetryController(RetrySetup setup)
            {
                this.setup = setup;
            }

            /// <summary>
            /// False once all attempts are used; else the wait before the next attempt.
            /// </summary>
            public bool NextAttempt(out TimeSpan delay)
            {
                delay = TimeSpan.Zero;
                if (CurrentAttempt >= setup.MaxAttempts)
                    return false;
                // Example: Delay 2 s and MaxAttempts 3 give waits of 0, 2 and 4 s and then false;
                // the first attempt never waits.
                delay = setup.Delay * CurrentAttempt;
                CurrentAttempt++;
                return true;
            }

            public void Dispose()
            {
            }
        }
    }
}
