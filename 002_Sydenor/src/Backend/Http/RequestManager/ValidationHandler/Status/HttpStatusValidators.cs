/*
 * Response checking for API operations. BasicResponseValidator lets success codes pass and turns
 * every other answer into an exception whose type tells the caller what happened.
 * HttpOperationValidationHandlerBuilder owns one such validator, can switch on its 401 rule and
 * can replace the check with a customization. BaseHttpApiOperation calls ValidateResponseAsync
 * after each send and before parsing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Http.RequestManager.Model;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status
{
    /// <summary>
    /// Turns an answer that is no success into an exception: 400 with the gateway's error body
    /// gives ApiGatewayValidationException, 401 (with auth validators) OAuth2InvalidGrantException,
    /// anything else HttpRequestException with the status code.
    /// </summary>
    public class BasicResponseValidator : IHttpStatusValidator
    {
        public bool WithAuth { get; set; }

        public HttpStatusCode? Status => null;

        public int Order => 0;

        public async Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default)
        {
            // A null response counts as a failure, not as a success.
            if (response == null)
                throw new HttpRequestException("No response");
            if (response.IsSuccessStatusCode)
                return;
            // The 401 rule is checked first. Without WithAuth, a 401 falls through to the
            // HttpRequestException at the end.
            if (WithAuth && response.StatusCode == HttpStatusCode.Unauthorized)
                throw new OAuth2InvalidGrantException("UNAUTHORIZED", $"{response.RequestMessage?.RequestUri} refused the access token");
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                ApiGatewayValidationError error = null;
                try
                {
                    // Read through the attribute names code, description and errors. A body that
                    // is not JSON leaves error null, and the raw body becomes the message.
                    error = string.IsNullOrEmpty(body) ? null : JsonSerializer.Deserialize<ApiGatewayValidationError>(body);
                }
                catch (JsonException)
                {
                }
                throw new ApiGatewayValidationException(response.StatusCode, error, error?.Message ?? body, body);
            }
            throw new HttpRequestException($"{response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }
    }

    /// <summary>
    /// Runs the validator on each answer; a customization runs in its place and may call it.
    /// </summary>
    public class HttpOperationValidationHandlerBuilder : IHttpOperationValidationHandler
    {
        private readonly BasicResponseValidator validator = new BasicResponseValidator();

        private readonly Dictionary<Type, Func<IHttpStatusValidator, HttpResponseMessage, CancellationToken, Task>> customizations =
            new Dictionary<Type, Func<IHttpStatusValidator, HttpResponseMessage, CancellationToken, Task>>();

        public HttpOperationValidationHandlerBuilder WithAuthValidators()
        {
            validator.WithAuth = true;
            return this;
        }

        public HttpOperationValidationHandlerBuilder WithCustomization<TValidator>(Func<TValidator, HttpResponseMessage, CancellationToken, Task> action)
            where TValidator : IHttpStatusValidator
        {
            // The wrapper casts the validator back to TValidator; registering the same type again
            // replaces the earlier customization.
            customizations[typeof(TValidator)] = (v, r, ct) => action((TValidator)v, r, ct);
            return this;
        }

        /// <summary>
        /// The lookup uses the type of the one validator, BasicResponseValidator, so only a
        /// customization for that type is found. It runs instead of the default checks and may call
        /// InvokeValidationAsync on the validator it receives.
        /// </summary>
        public Task ValidateResponseAsync(HttpResponseMessage response, CancellationToken ct = default) =>
            customizations.TryGetValue(validator.GetType(), out var custom)
                ? custom(validator, response, ct)
                : validator.InvokeValidationAsync(response, ct);
    }
}
