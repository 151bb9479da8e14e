/*
 * Steps of the login view: login, then password.
 */
namespace Sydenor.UI.Login
{
    public enum LoginViewState
    {
        Login,
        Password
    }
}
