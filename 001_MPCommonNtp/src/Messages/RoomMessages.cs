/*
 * Mutable holders for the room messages. Their list properties are created empty and cannot be
 * replaced, only filled in place, which is how the packet readers populate them.
 */
using System.Collections.Generic;

namespace MPCommon.Messages
{
    public class RiderInfoMessage
    {
        public RiderInfo Rider { get; set; }
    }

    public class RidersInfoMessage
    {
        public List<RiderInfo> Riders { get; } = new List<RiderInfo>();
    }

    public class RidersRuntimeDataMessage
    {
        public List<RiderRuntimeData> RidersData { get; } = new List<RiderRuntimeData>();
    }

    /// <summary>
    /// Asks the room for the info of riders this client does not know yet.
    /// </summary>
    public class RidersInfoRequestMessage
    {
        public List<int> RiderIds { get; } = new List<int>();

        /// <summary>
        /// Duplicate ids are skipped by a linear scan, so adding 7 twice leaves a single 7 in the
        /// request.
        /// </summary>
        public void AddRiderId(int peerId)
        {
            if (!RiderIds.Contains(peerId))
            {
                RiderIds.Add(peerId);
            }
        }
    }

    public class SplitResultsMessage
    {
        public short Index { get; set; }
        public List<SplitResult> Results { get; } = new List<SplitResult>();
    }

    public class KudosDataMessage
    {
        public int SenderPeerId { get; set; }
        public int ReceiverPeerId { get; set; }
        public KudosType Type { get; set; }
    }
}
