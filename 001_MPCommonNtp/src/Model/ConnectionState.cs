/*
 * Connection states, the reasons a connection was dropped or refused, and an event-args type that
 * pairs the new state with its reason and cannot change after construction.
 */
using System;

namespace MPCommon.Model
{
    public enum ConnectionStateType
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// None is the zero value, so a reason left at its default reads as None.
    /// </summary>
    public enum DisconnectedReasonType
    {
        None,
        ClientSentDisconnectPackage,
        EndGameServerSide,
        NetworkError,
        NetworkFailed,
        GenericError,
        DuplicateLogin,
        AlreadyConnectedToOtherSession,
        ClientVersionNotSupported,
        UserBannedInRoom,
        RefuseReasonAlreadyConnected,
        RefuseReasonOldClient,
        RefuseReasonBanned,
        RefuseReasonInvalidTrainingTime,
        SignalRServerFailed
    }

    /// <summary>
    /// The state a multiplayer connection moved to, and why it was lost when it was.
    /// </summary>
    public class ConnectionStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Only the state is needed for changes that carry no reason; for example, passing
        /// Connected alone gives reason None.
        /// </summary>
        public ConnectionStateChangeEventArgs(ConnectionStateType connectionState, DisconnectedReasonType disconnectedReason = DisconnectedReasonType.None)
        {
            ConnectionState = connectionState;
            DisconnectedReason = disconnectedReason;
        }

        public ConnectionStateType ConnectionState { get; }

        public DisconnectedReasonType DisconnectedReason { get; }
    }
}
