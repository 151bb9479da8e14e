// Stand-in for the multiplayer room client (the room server is not part of this program): it never connects, so there is no room and no remote riders, and the app rides solo.
using MPCommon.Model;

namespace Sydenor.Backend.Network
{
    internal class MpRoomConnection
    {
        public ConnectionStateType State => ConnectionStateType.Disconnected;

        public int Latency => 0;

        /// <summary>
        /// False: nothing is sent while not connected.
        /// </summary>
        public bool Send(object message) => State == ConnectionStateType.Connected;
    }
}
