/*
 * Pairs a split's index with its split result from the messages.
 */
using MPCommon.Messages;

namespace Sydenor.Backend.Multiplayer.Model
{
    public class LocalSplitResult
    {
        public short SplitIndex { get; set; }
        public SplitResult Split { get; set; }
    }
}
