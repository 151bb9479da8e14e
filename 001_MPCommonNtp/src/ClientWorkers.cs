using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// What the room client asks of the app while riding a route with others: the rider's own data
    /// to send, and the data received from the room.
    /// </summary>
    public interface IRouteClientWorker
    {
        void FillRiderInfo(RiderInfoMessage msg);
        void FillRidersRuntimeData(RidersRuntimeDataMessage msg);
        void UpdateRidersInfo(RidersInfoMessage msg);
        void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg);
        void ReceiveKudos(KudosDataMessage msg);
        void UpdateLatency(int latency);
    }

    /// <summary>
    /// What the room client asks of the app in an online race: split results both ways.
    /// </summary>
    public interface IOnlineRaceClientWorker
    {
        void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg);
        short RequestSplitResults();
        void FillSplitResults(SplitResultsMessage msg);
    }
}
