/*
 * Event argument types that carry one of three things to handlers: an app state, ride data, or an
 * action type with its data. Each only stores what its constructor receives and exposes it
 * read-only.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class AppStateEventArgs : EventArgs
    {
        public AppStateEventArgs(IAppState appState) => AppState = appState;

        public IAppState AppState { get; }
    }

    public class RideDataEventArgs : EventArgs
    {
        public RideDataEventArgs(AppTrainingData rideData) => RideData = rideData;

        public AppTrainingData RideData { get; }
    }

    public class SendActionEventArgs : EventArgs
    {
        /// <summary>
        /// Type and data are stored as given, and nothing checks that they belong together.
        /// </summary>
        public SendActionEventArgs(SendActionType type, ISendActionData data)
        {
            Type = type;
            Data = data;
        }

        public SendActionType Type { get; }
        public ISendActionData Data { get; }
    }
}
