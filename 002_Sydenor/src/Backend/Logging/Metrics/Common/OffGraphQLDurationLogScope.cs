/*
 * A no-op IGraphQLDurationLogScope: every member, Dispose included, does nothing, so callers can
 * make the same scope calls while nothing is recorded.
 */
using System;
using Sydenor.Backend.Api.GraphQL;

namespace Sydenor.Backend.Logging.Metrics.Common
{
    public class OffGraphQLDurationLogScope : IGraphQLDurationLogScope
    {
        public void Dispose()
        {
        }

        public void AddPayloadParam<T>(string name, T value)
        {
        }

        public void WithRequest(SydenorGraphQLRequest request)
        {
        }

        public void WithHttpInfo(SydenorGraphQLRequest request)
        {
        }

        public void WithResponse()
        {
        }

        public void WithException(Exception ex)
        {
        }
    }
}
