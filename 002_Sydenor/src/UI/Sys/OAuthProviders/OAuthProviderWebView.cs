/*
 * Base web view for signing in with a provider. Once the browser is ready it loads the subclass's
 * login URL and checks every loaded URL against the expected redirect. On a match, the subclass
 * extracts a token and AccessTokenProvidedEvent is raised with it.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.UI.Sys.OAuthProviders
{
    public abstract class OAuthProviderWebView<TProviderToken> : Common.WebBrowser.WebView where TProviderToken : OAuthProviderToken
    {
        public event EventHandler<TProviderToken> AccessTokenProvidedEvent
        {
            add => accessTokenProvidedEvent += value;
            remove => accessTokenProvidedEvent -= value;
        }

        private WeakEvent<EventHandler<TProviderToken>> accessTokenProvidedEvent;

        protected abstract string BuildRequestedLoginUrl();
        protected virtual string CookieDomainToClean { get; } = null;

        protected abstract bool IsExpectedRedirectUri(Uri uri);
        protected abstract TProviderToken ExtractProviderToken(Uri uri);

        protected bool CookieInitialCleanUpDone { get; private set; }

        protected void InitRequestParams()
        {
            // BuildRequestedLoginUrl is called twice here; a null or empty result leaves Url as it
            // was.
            if (!string.IsNullOrEmpty(BuildRequestedLoginUrl()))
            {
                Url = BuildRequestedLoginUrl();
            }
        }

        protected override void OnUrlLoaded(Uri loadedUrl)
        {
            base.OnUrlLoaded(loadedUrl);
            if (IsExpectedRedirectUri(loadedUrl))
            {
                // The token is raised exactly as extracted, whether or not it carries an error, so
                // handlers must check HasError.
                var providerToken = ExtractProviderToken(loadedUrl);
                OnAccessTokenProvided(providerToken);
            }
        }

        protected override void OnBrowserReady()
        {
            base.OnBrowserReady();
            InitRequestParams();
        }

        private void OnAccessTokenProvided(TProviderToken e)
        {
            ExceptionUtils.SafeInvoke(accessTokenProvidedEvent, new object[] { this, e }, log);
        }
    }
}
