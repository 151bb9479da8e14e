/*
 * Typed API operation whose result type is UserEmailCheckApiResponse; its one override puts an
 * X-Api-Key header on each request it configures.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.Backend.Auth.Api
{
	public class CheckUserEmailApiOperation : BaseHttpApiOperation<UserEmailCheckApiResponse>
	{
		private const string UriPath = "/checks/is-email-available";

        protected override void ConfigureRequest(MultiRequest request)
        {
            // AppConfig.EmailCheckApiKey is read only when this delegate runs, and
            // TryAddWithoutValidation skips header-format checks.
            request.Config.AddHeaders = headers => headers.TryAddWithoutValidation("X-Api-Key", AppConfig.EmailCheckApiKey);
        }
	}
}
