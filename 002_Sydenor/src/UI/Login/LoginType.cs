/*
 * Login methods; only credential login is defined.
 */
namespace Sydenor.UI.Login
{
    public enum LoginType
    {
        CredentialsLogin
    }
}
