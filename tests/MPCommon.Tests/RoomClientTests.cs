/*
 * Runs real RoomClient instances against the room server, which each test starts in the same
 * process on port 0 so that the system picks a free port. xUnit makes a new instance for every
 * test, so every test has its own server and riders. The test thread drives all clients through
 * Pump, which calls each client's Update until a condition holds. Rider stands in for the app's
 * client workers: it fills in its own info and runtime data, and it records the info, data and
 * kudos it receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MPCommon.Messages;
using MPCommon.Model;
using RoomServer;
using Xunit;

namespace MPCommon.Tests
{
    // Room clients through the room server stand-in, started in-process on a free port of 127.0.0.1.
    public class RoomClientTests : IDisposable
    {
        /// <summary>
        /// TextWriter.Null discards the server's log output.
        /// </summary>
        private readonly Server server = new Server(TextWriter.Null);
        private readonly List<Rider> riders = new List<Rider>();

        /// <summary>
        /// Port 0 lets the system choose the port; Join later reads the actual one from
        /// server.Port.
        /// </summary>
        public RoomClientTests() => server.Start(0);

        [Fact]
        public void Riders_of_one_room_see_each_other_and_a_kudos_and_another_room_sees_nothing()
        {
            var anna = Join("anna", "route-7");
            var ben = Join("ben", "route-7");
            var carl = Join("carl", "route-8");

            Pump(() => anna.Knows(ben) && ben.Knows(anna));
            Assert.NotEqual(anna.Client.PeerId, ben.Client.PeerId);
            // Rider never sets Id on its runtime data, so this match relies on ben's peer id being
            // set on the data before it reaches anna. The distance and status are the values ben's
            // FillRidersRuntimeData writes.
            Assert.Contains(anna.Data, d => d.Id == ben.Client.PeerId && d.Distance == 125.5f && d.Status == RiderStatus.Running);

            Assert.True(anna.Client.Send(new KudosDataMessage { Type = KudosType.Heart }));
            Pump(() => ben.Kudos.Count > 0);
            Assert.Equal(anna.Client.PeerId, ben.Kudos.Single().SenderPeerId);
            Assert.Equal(KudosType.Heart, ben.Kudos.Single().Type);
            // The sender does not get its own kudos back.
            Assert.Empty(anna.Kudos);

            Assert.Equal(ConnectionStateType.Connected, carl.Client.State);
            Assert.Empty(carl.Infos);
            Assert.Empty(carl.Kudos);
            // carl shares no room with anna or ben, so the only runtime data he receives carry his
            // own peer id.
            Assert.All(carl.Data, d => Assert.Equal(carl.Client.PeerId, d.Id));
        }

        [Fact]
        public void A_rider_who_leaves_is_reported_gone_to_the_others()
        {
            var anna = Join("anna", "route-7");
            var ben = Join("ben", "route-7");
            Pump(() => anna.Knows(ben) && ben.Knows(anna));
            var benId = ben.Client.PeerId;

            ben.Client.Dispose();

            // anna learns that ben has gone through runtime data with his old peer id and the
            // Disconnected status, so benId is saved before the dispose.
            Pump(() => anna.Data.Any(d => d.Id == benId && d.Status == RiderStatus.Disconnected));
            // A disposed client refuses to send and returns false.
            Assert.False(ben.Client.Send(new KudosDataMessage()));
        }

        private Rider Join(string name, string room)
        {
            var rider = new Rider(name);
            rider.Client.Connect($"127.0.0.1:{server.Port}", new RoomId(room), "tests");
            riders.Add(rider);
            return rider;
        }

        /// <summary>
        /// Calls Update on every client every 10 ms until done returns true, and fails the test
        /// after 5 seconds.
        /// </summary>
        private void Pump(Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                riders.ForEach(r => r.Client.Update());
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // The clients are disposed before the server that they are connected to.
            riders.ForEach(r => r.Client.Dispose());
            server.Dispose();
        }

        // Does what the app's client data manager does with the room: sends its own rider, keeps what
        // arrives and asks for the info of riders it does not know.
        private class Rider : IRouteClientWorker, IOnlineRaceClientWorker
        {
            private readonly RiderInfo own;
            public readonly List<RiderInfo> Infos = new List<RiderInfo>();
            public readonly List<RiderRuntimeData> Data = new List<RiderRuntimeData>();
            public readonly List<KudosDataMessage> Kudos = new List<KudosDataMessage>();

            public Rider(string name)
            {
                // The avatar part lets Knows check that nested info comes through the server
                // intact.
                own = new RiderInfo { FirebaseUid = name, Username = name, AvatarInfo = new AvatarInfo { Parts = { new AvatarPartInfo { Id = "helmet-1" } } } };
                Client = new RoomClient(this, this, new NetworkRuntimeDataUpdatePeriod(TimeSpan.FromMilliseconds(50)));
            }

            public RoomClient Client { get; }

            /// <summary>
            /// A rider counts as known only once both its info (with matching uid, peer id and
            /// avatar part) and some of its runtime data have arrived.
            /// </summary>
            public bool Knows(Rider other) =>
                Infos.Any(i => i.FirebaseUid == other.own.FirebaseUid && i.Id == other.Client.PeerId && i.AvatarInfo.Parts[0].Id == "helmet-1")
                && Data.Any(d => d.Id == other.Client.PeerId);

            public void FillRiderInfo(RiderInfoMessage msg) => msg.Rider = own;
            public void FillRidersRuntimeData(RidersRuntimeDataMessage msg) => msg.RidersData.Add(new RiderRuntimeData { Status = RiderStatus.Running, Distance = 125.5f });
            public void UpdateRidersInfo(RidersInfoMessage msg) => Infos.AddRange(msg.Riders);

            public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
            {
                Data.AddRange(msg.RidersData);
                // Asks for info on every rider whose data arrived but whose info has not, skipping
                // itself. Without these requests Knows would never become true.
                foreach (var d in msg.RidersData.Where(d => d.Id != Client.PeerId && Infos.All(i => i.Id != d.Id)))
                    infoRequestMsg.AddRiderId(d.Id);
            }

            public void ReceiveKudos(KudosDataMessage msg) => Kudos.Add(msg);
            public void UpdateLatency(int latency) { }
            public void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg) { }
            public short RequestSplitResults() => -1;
            public void FillSplitResults(SplitResultsMessage msg) { }
        }
    }
}
