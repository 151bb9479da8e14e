// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Messages
{
    /// <summary>
    /// Immutable message carrying a single TargetFtp value, fixed at construction.
    /// </summary>
    public class TestTargetFtpChangedMessage
    {
        public int TargetFtp { get; }

        public TestTargetFtpChangedMessage(int targetFtp)
        {
            TargetFtp = targetFtp;
        }
    }
}
