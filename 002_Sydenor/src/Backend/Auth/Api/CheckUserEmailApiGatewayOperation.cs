/*
 * Builds a POST request to the email check-state endpoint whose JSON body carries the given email,
 * expecting a UserEmailCheckApiResponse in reply.
 */
using System.Net.Http;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Auth.Api
{
    public class CheckUserEmailApiGatewayOperation : BaseApiGatewayOperation<UserEmailCheckApiResponse>
    {
        private const string UriPath = "/user/email/check-state";

        public CheckUserEmailApiGatewayOperation(string email) : base(HttpMethod.Post, UriPath)
        {
            SetJsonBody(new { email });
        }
    }
}
