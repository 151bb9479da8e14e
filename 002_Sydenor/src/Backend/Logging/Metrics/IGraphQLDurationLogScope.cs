/*
 * Duration log scope for GraphQL calls, with hooks that record the request, HTTP info, the
 * response or an exception.
 */
using System;
using Sydenor.Backend.Api.GraphQL;

namespace Sydenor.Backend.Logging.Metrics
{
    public interface IGraphQLDurationLogScope : IDurationLogScope
    {
        void WithRequest(SydenorGraphQLRequest request);
        void WithHttpInfo(SydenorGraphQLRequest request);
        void WithResponse();
        void WithException(Exception ex);
    }
}
