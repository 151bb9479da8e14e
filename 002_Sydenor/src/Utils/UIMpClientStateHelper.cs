/*
 * Turns multiplayer connection state changes into UI text and decides whether a change should be
 * logged or shown as a toast. States other than Disconnected show their enum name, while
 * disconnects map known reasons to localized messages and fall back to a raw state and reason
 * string.
 */
using System;
using MPCommon.Model;


namespace Sydenor.Utils
{
    public static class UIMpClientStateHelper
    {
        // Convert ConnectionStateChangeEventArgs to text content
        public static string UIMessageString(ConnectionStateChangeEventArgs state)
        {
            if (state.ConnectionState != ConnectionStateType.Disconnected)
            {
                return state.ConnectionState.ToString();
            }

            switch (state.DisconnectedReason)
            {
                case DisconnectedReasonType.AlreadyConnectedToOtherSession:
                    // This reason reads from the main I18n table, unlike the other reasons, which
                    // use I18n.Other.
                    return I18n.Get("StartTrainingRideAlreadyRunningErrorMessage");
                case DisconnectedReasonType.ClientVersionNotSupported:
                    // I18n key format - netVersionNotSupported
                    return I18n.Other.Get("netVersionNotSupported");
                case DisconnectedReasonType.UserBannedInRoom:
                    // I18n key format - netUserBannedInRoom
                    return I18n.Other.Get("netUserBannedInRoom");
                case DisconnectedReasonType.GenericError:
                    return I18n.Other.Get("netMultiplayerConnectionFail");
                default:
                    // Unmapped reasons show both enum names, e.g. "Disconnected -
                    // EndGameServerSide".
                    return state.ConnectionState + " - " + state.DisconnectedReason;
            }
        }

        public static bool ShouldLogStateChange(ConnectionStateChangeEventArgs state)
        {
            return state.ConnectionState == ConnectionStateType.Disconnected;
        }

        public static bool ShouldShowToastNotification(ConnectionStateChangeEventArgs state)
        {
            // A server-side game end still disconnects but raises no toast, while every other
            // disconnect, with or without a mapped message, does.
            return state.ConnectionState == ConnectionStateType.Disconnected
                   && state.DisconnectedReason != DisconnectedReasonType.EndGameServerSide;
        }
    }
}
