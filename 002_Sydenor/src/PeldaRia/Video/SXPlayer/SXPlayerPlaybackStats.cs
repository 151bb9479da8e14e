/*
 * Holds mutable counters and accumulated times for one playback session as public fields for
 * direct updates; Reset returns every field to its initial value.
 */
using UnityEngine;

namespace PeldaRia.Video.SXPlayer
{
    public class SXPlayerPlaybackStats
    {
        public Vector2Int FrameSize = new Vector2Int();
        public double PlaybackTime = 0;
        public int SeekCount = 0;
        public int JumpCount = 0;
        public int BufferingCount = 0;
        public double BufferingTotalTime = 0;
        public int BufferingFrom1ToInfCount = 0;
        public double BufferingFrom1ToInfTotalTime = 0;
        public double FullCacheTotalTime = 0;
        public int ReadPacketTimeoutCount = 0;
        public int LoadPacketCount = 0;
        public int DecodeFrameCount = 0;
        public int RenderFrameCount = 0;
        
        /// <summary>
        /// Virtual so a derived stats class can clear its own fields too. It must be kept in step
        /// with the field initializers above whenever a field is added.
        /// </summary>
        public virtual void Reset()
        {
            FrameSize = new Vector2Int();
            PlaybackTime = 0;
            SeekCount = 0;
            JumpCount = 0;
            BufferingCount = 0;
            BufferingTotalTime = 0;
            BufferingFrom1ToInfCount = 0;
            BufferingFrom1ToInfTotalTime = 0;
            FullCacheTotalTime = 0;
            ReadPacketTimeoutCount = 0;
            LoadPacketCount = 0;
            DecodeFrameCount = 0;
            RenderFrameCount = 0;
        }
    }
}
