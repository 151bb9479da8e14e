/*
 * Posts form fields to the token path under the API base URL, with a customized response check.
 * Any 4xx answer is turned into an OAuth2 exception before the usual validator runs. The password
 * and refresh-token subclasses only choose which fields the factory builds.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Auth.Api
{
    /// <summary>
    /// A request to the token server. An "invalid_client" answer gives
    /// OAuth2InvalidClientException, any other refusal OAuth2InvalidGrantException with the
    /// server's reason as Code.
    /// </summary>
    public abstract class BaseTokenOperation : BaseHttpApiOperation<OAuth2Token>
    {
        private const string TokenPath = "/oauth/token";

        protected BaseTokenOperation(OauthTokenOperationData data, CancellationToken cancellationToken = default)
            : base(HttpMethod.Post, AppConfig.SydenorApiUrl, TokenPath, ct: cancellationToken)
        {
            // The form body is built from the fields the data factory prepared for the chosen
            // grant.
            SetFormBody(data.Fields);
            // Wraps BasicResponseValidator. For example, a 400 or 401 answer throws an OAuth2
            // exception here and never reaches the default validation, while a 500 or 200 answer
            // goes straight to validator.InvokeValidationAsync.
            ValidationHandlerBuilder.WithCustomization<BasicResponseValidator>(async (validator, response, ct) =>
            {
                if (response != null && (int)response.StatusCode >= 400 && (int)response.StatusCode < 500)
                    await ThrowOAuthErrorAsync(response);
                await validator.InvokeValidationAsync(response, ct);
            });
        }

        /// <summary>
        /// Always throws: it parses the body only to choose the exception type and its message.
        /// </summary>
        private static async Task ThrowOAuthErrorAsync(HttpResponseMessage response)
        {
            string error = null, description = null;
            try
            {
                // A body that is not valid JSON raises JsonException, which is caught below and
                // leaves both error and description null.
                using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                if (doc.RootElement.TryGetProperty("error", out var e)) error = e.GetString();
                if (doc.RootElement.TryGetProperty("error_description", out var d)) description = d.GetString();
            }
            catch (JsonException)
            {
            }

            // Only the exact error "invalid_client" gives the client exception. Every other 4xx
            // falls through to the grant exception.
            if (error == "invalid_client")
                throw new OAuth2InvalidClientException(description ?? error);
            // Example: the body {"error":"invalid_grant"} with no description gives
            // "invalid_grant" for both arguments. A 401 with an empty body gives "Unauthorized"
            // and null.
            throw new OAuth2InvalidGrantException(description ?? error ?? response.StatusCode.ToString(), error);
        }
    }

    public sealed class PasswordTokenOperation : BaseTokenOperation
    {
        public PasswordTokenOperation(string email, string password, IOauthTokenOperationDataFactory dataFactory, CancellationToken cancellationToken = default)
            : base(dataFactory.CreatePasswordOperationData(email, password), cancellationToken)
        {
        }
    }

    public sealed class RefreshTokenOperation : BaseTokenOperation
    {
        public RefreshTokenOperation(string refreshToken, IOauthTokenOperationDataFactory dataFactory, CancellationToken cancellationToken = default)
            : base(dataFactory.CreateRefreshTokenOperationData(refreshToken), cancellationToken)
        {
        }
    }
}
