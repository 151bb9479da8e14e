namespace Sydenor.Backend.Auth.Model
{
    public static class AuthTypeExtensions
    {
        /// <summary>
        /// The provider sent with login analytics: "email" for e-mail and password, empty for the remembered user id.
        /// </summary>
        public static string ToAnalyticValue(this AuthType authType) => authType == AuthType.EmailPass ? "email" : string.Empty;
    }
}
