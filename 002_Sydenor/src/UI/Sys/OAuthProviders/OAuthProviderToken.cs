/*
 * Carries a provider's access token or its error fields. HasError is true when any of the three
 * error fields is non-empty.
 */
namespace Sydenor.UI.Sys.OAuthProviders
{
    public class OAuthProviderToken
    {
        public string AccessToken { get; set; }
        public string Error { get; set; }
        public string ErrorReason { get; set; }
        public string ErrorDescription { get; set; }

        public bool HasError => !string.IsNullOrEmpty($"{Error}{ErrorReason}{ErrorDescription}");
    }
}
