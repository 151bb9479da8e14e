/*
 * Supplies OAuth access tokens to BestHTTP SignalR connections through the token service.
 * StartAuthentication fetches a token and raises the success event for a non-empty token, or the
 * failure event for an empty token or any exception. PrepareRequest puts the token in an
 * Authorization bearer header and, for some requests, also in an access_token query parameter.
 * PrepareUri either strips a leading "??" from the query or adds that parameter to WebSocket URIs.
 */
using System;
using System.Threading;
using BestHTTP;
using BestHTTP.Connections;
using BestHTTP.SignalRCore;
using JetBrains.Annotations;
using Sydenor.Backend.Auth.AuthService;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
	[UsedImplicitly]
	public class SignalRAuthenticationProvider : IAuthenticationProvider
	{
		private readonly IOAuthTokenService oAuthTokenService;
		
		public bool IsPreAuthRequired => true;

		public event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;

		public event OnAuthenticationFailedDelegate OnAuthenticationFailed;

		public SignalRAuthenticationProvider(IOAuthTokenService oAuthTokenService)
		{
			this.oAuthTokenService = oAuthTokenService;
		}

		public async void StartAuthentication()
		{
			try
			{
				var token = await oAuthTokenService.GetAccessTokenAsync(CancellationToken.None, false);
				if (string.IsNullOrEmpty(token))
				{
					OnAuthenticationFailed?.Invoke(this, "Access token is null or empty");
				}
				else
				{
					OnAuthenticationSucceded?.Invoke(this);
				}
			}
			catch (Exception ex)
			{
				OnAuthenticationFailed?.Invoke(this, $"Access token is not reachable. Exception: {ex}");
			}
		}
		
		public async void PrepareRequest(HTTPRequest request)
		{
			var token = await oAuthTokenService.GetAccessTokenAsync(CancellationToken.None, false);
			if (!string.IsNullOrEmpty(token))
			{
				request.SetHeader("Authorization", $"Bearer {token}");
			}
			// The URI is rewritten with the token only when the current URI is not plain HTTP and
			// the request URI is not WebSocket; otherwise the header alone carries it.
			if (HTTPProtocolFactory.GetProtocolFromUri(request.CurrentUri) != SupportedProtocols.HTTP &&
			    HTTPProtocolFactory.GetProtocolFromUri(request.Uri) != SupportedProtocols.WebSocket)
			{
				request.Uri = PrepareUriImpl(request.Uri, token);
			}
		}
		
		public Uri PrepareUri(Uri uri)
		{
			// Uri.Query keeps its leading '?', so "??a=b" becomes "a=b" after Substring(2) and the
			// builder puts one '?' back, giving "?a=b"; such a URI gets no token added.
			if (uri.Query.StartsWith("??"))
			{
				var ub = new UriBuilder(uri);
				ub.Query = ub.Query.Substring(2);
				return ub.Uri;
			}
            
			if (HTTPProtocolFactory.GetProtocolFromUri(uri) == SupportedProtocols.WebSocket)
			{
				uri = PrepareUriImpl(uri);
			}
			return uri;
		}

		public void Cancel()
		{
			// there is nothing to cancel
		}
		
		private Uri PrepareUriImpl(Uri uri, string accessToken = null)
		{
			// An existing query gets the parameter after '&': "?x=1" with token T becomes
			// "?x=1&access_token=T"; with no token the result ends in "access_token=" with no
			// value.
			var query = string.IsNullOrEmpty(uri.Query) ? "" : uri.Query + "&";
			return new UriBuilder(uri.Scheme, uri.Host, uri.Port, uri.AbsolutePath, query + "access_token=" + accessToken).Uri;
		}
	}
}
