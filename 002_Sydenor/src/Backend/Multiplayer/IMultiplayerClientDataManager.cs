/*
 * Client-side multiplayer data contract that also inherits the online race and route worker, peer
 * mapper and IDisposable contracts. Its rider, runtime, kudos and split events and several members
 * (RemoveInactiveUsers, HasData, MainRiderFirebaseUid, finish status and timestamp,
 * IsMainRiderBanned) have the same signatures as those on the separate data adapters. It adds room
 * id, client type, connection limitation, a client peer id setter, hiding of net riders and a
 * UserBanned event.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using MPCommon;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer
{
    public interface IMultiplayerClientDataManager : IOnlineRaceClientWorker, IRouteClientWorker, IPeerToFirebaseMapper, IDisposable
    {
        event Action<NetRider> RiderUpdated;
        event Action<int, NetRider> RiderAdded;
        event Action<NetRider> RiderRemoved;
        event Action<NetRider> RiderConnected;
        event Action<NetRider> RiderDisconnected;
        event Action<KudosReceivedMessage> KudosReceived;
        event Action RuntimeDataUpdated;
        event Action<int, List<UserSplitResultContractData>> SplitDataChanged;
        event Action<string, string, bool> UserBanned;

        bool RemoveInactiveUsers();
        string MainRiderFirebaseUid { get; }
        MultiplayerClientType ClientType { get; }
        MPCommon.Messages.RoomId RoomId { get; }
        MPCommon.Messages.ConnectionLimitationStatus ConnectionLimitation { get; }
        void SetClientPeerId(int peerId);
        /// <summary>
        /// Unlike ISplitsDataAdapter, RequestSplitResults takes no distance and SetSplitResult
        /// takes no peer id; SetClientPeerId is the member here that supplies a peer id.
        /// </summary>
        void RequestSplitResults(short splitIndex);
        void SetSplitResult(short index, TimeSpan time);
        int NetRidersCount { get; }
        TimeSpan FinishPacketTimeStamp { get; }
        bool IsFinishStatusConfirmed { get; }
        bool HasData { get; }
        void HideNetRiders(bool hide);
        bool IsMainRiderInit { get; }
        bool IsMainRiderBanned { get; }
    }
}
