/*
 * Records one GraphQL request as a duration log scope. WithRequest captures variables, the auth
 * flag and the description, and WithHttpInfo captures the request message. Exactly one of
 * WithResponse or WithException then attaches a built HttpResponseMessage to the log event and
 * disposes the scope. OnFinish then adds the duration and the captured request fields as
 * properties. WithHttpInfo has to come before the completing call, or the logged response carries
 * no request.
 */
using System;
using System.Net;
using System.Net.Http;
using Sydenor.Backend.Api.GraphQL;
namespace Sydenor.Backend.Logging.Metrics.Common
{
    public class GraphQLDurationLogScope : DurationLogScope, IGraphQLDurationLogScope
    {
        private const string RequestDuration = "RequestDuration";
        private const string Variables = "Variables";
        private const string Auth = "Auth";
        private const string Description = "Description";

        /// <summary>
        /// Set only by WithResponse; on the exception path it stays null, so RequestDuration is
        /// logged as null.
        /// </summary>
        private TimeSpan? responseTime;
        private object variables;
        private bool auth;
        private string description;

        private HttpRequestMessage requestMessage;

        public GraphQLDurationLogScope(NLog.LogEventBuilder leb, string memberName = "")
            : base(leb, memberName)
        {
        }

        public void WithRequest(SydenorGraphQLRequest request)
        {
            variables = request.Variables;
            auth = request.Auth;
            // A null description is stored as an empty string.
            description = request.Description ?? string.Empty;
        }

        public void WithHttpInfo(SydenorGraphQLRequest request)
        {
            requestMessage = request.RequestMessage;
        }

        public void WithResponse()
        {
            // Elapsed time is taken when the response arrives, before Dispose runs OnFinish.
            responseTime = FromStart();
            // The logged response is a new object holding only the captured request and a fixed
            // 200 status.
            HttpResponseMessage responseMessage = new HttpResponseMessage
            {
                RequestMessage = requestMessage,
                StatusCode = HttpStatusCode.OK
            };
            LogEventBuilder.WithHttp(responseMessage, false);
            Dispose();
        }

        public void WithException(Exception ex)
        {
            // No status is set here, so the logged response keeps HttpResponseMessage's default
            // status, and the exception is attached separately.
            HttpResponseMessage responseMessage = new HttpResponseMessage
            {
                RequestMessage = requestMessage,
            };
            LogEventBuilder.WithHttp(responseMessage, true);
            LogEventBuilder.Exception(ex);
            Dispose();
        }

        protected override void OnFinish()
        {
            LogEventBuilder
                .Property(RequestDuration, responseTime?.TotalNanoseconds())
                .Property(Auth, auth)
                .Property(Variables, variables)
                .Property(Description, description);
        }
    }
}
