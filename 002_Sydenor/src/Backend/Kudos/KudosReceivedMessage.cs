using MPCommon.Messages;

namespace Sydenor.Backend.Kudos
{
    /// <summary>
    /// Kudos of the given type that another rider sent to this one.
    /// </summary>
    public class KudosReceivedMessage
    {
        public string SenderFirebaseUid { get; }
        public KudosType Type { get; }

        public KudosReceivedMessage(string senderFirebaseUid, KudosType type)
        {
            SenderFirebaseUid = senderFirebaseUid;
            Type = type;
        }
    }
}
