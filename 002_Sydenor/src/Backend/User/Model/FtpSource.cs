/*
 * Records where a user's FTP value came from: manual entry, estimation, a default, or unknown.
 */
namespace Sydenor.Backend.User.Model
{
    public enum FtpSource
    {
        Unknown,
        Manual,
        Estimated,
        Default,
    }
}
