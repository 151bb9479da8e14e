namespace Sydenor.Backend.Auth.Model
{
    /// <summary>
    /// How the user signed in: with the remembered user id (auto-login) or e-mail and password.
    /// </summary>
    public enum AuthType
    {
        UserId,
        EmailPass,
    }
}
