using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// A portal that signs the user in with a one-time code: the code is asked for with the
    /// user's token, and the portal's login page takes it and goes on to the target page.
    /// Without a signed-in user the target is opened as it is.
    /// </summary>
    public abstract class OneTimeCodeUrlComposer : ISydenorUrlComposer
    {
        private readonly IHttpRequestManager requestManager;
        private readonly IOAuthTokenProvider tokenProvider;

        public abstract SydenorPortal Portal { get; }

        public abstract Uri BaseUri { get; }

        protected OneTimeCodeUrlComposer(IHttpRequestManager requestManager, IOAuthTokenProvider tokenProvider)
        {
            this.requestManager = requestManager;
            this.tokenProvider = tokenProvider;
        }

        public async Task<Uri> ComposeAuthUrlAsync(Uri target)
        {
            if (tokenProvider == null || !tokenProvider.HasUserToken)
                return target;
            var code = await new OneTimeCodeOperation(BaseUri).SendAsync(requestManager, QueueId.ServiceRequests);
            if (string.IsNullOrEmpty(code?.Code))
                return target;
            return new Uri(BaseUri, $"/auth/one-time-login?code={Uri.EscapeDataString(code.Code)}&redirect={Uri.EscapeDataString(target.PathAndQuery)}");
        }

        public class OneTimeCodeData
        {
            public string Code { get; set; }
        }

        private class OneTimeCodeOperation : BaseAuthHttpApiOperation<OneTimeCodeData>
        {
            public OneTimeCodeOperation(Uri baseUri) : base(HttpMethod.Post, baseUri, "/api/auth/one-time-code")
            {
            }
        }
    }
}
