/*
 * Value objects for network state: the status with its derived flags, the message that announces
 * it, and the outcome of one check attempt.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public class NetworkCheckingStatus
    {
        public NetworkCheckingStatusType Status { get; }

        /// <summary>
        /// Reachable covers both Connected and ReachableNotConnected, so it is true even when the
        /// back end did not answer; NotInitialized counts as unreachable.
        /// </summary>
        public bool IsNetworkReachable => Status == NetworkCheckingStatusType.Connected || Status == NetworkCheckingStatusType.ReachableNotConnected;
        public bool IsNetworkConnected => Status == NetworkCheckingStatusType.Connected;

        public NetworkCheckingStatus(NetworkCheckingStatusType status)
        {
            Status = status;
        }
    }

    public class NetworkStatusChangedMessage
    {
        public NetworkCheckingStatus Status { get; }

        public NetworkStatusChangedMessage(NetworkCheckingStatus status)
        {
            Status = status;
        }
    }

    public class CheckAttemptResult
    {
        public CheckAttemptResultType Type { get; }

        public CheckAttemptResult(CheckAttemptResultType type)
        {
            Type = type;
        }
    }
}
