// Stand-in for the native FFmpeg adaptive-resolution player (a decoder and renderer, not rebuilt):
// it opens no stream and decodes nothing; it keeps the tracks, targets and flags its callers set,
// reports the target frame as shown, and answers an open at once.
using System;
using System.Collections.Generic;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.Video.SXPlayer
{
    public enum AvrPlayerUpdateQualityMode
    {
        Auto,
        Manual
    }

    public class AvrPlayerTrack
    {
        public string Url { get; set; }
        public int CachedPacketCount { get; set; }
    }

    public class AvrPlayerVideoOpenParameters
    {
        /// <summary>
        /// Holds the very list passed to OpenVideoAsync, not a copy. Later edits to that list show
        /// up here but not in the tracks built from it.
        /// </summary>
        public List<string> VideoUrls { get; set; } = new List<string>();
        public int DefaultTrackIndex { get; set; }
        public bool UseHardwareAcceleration { get; set; }
    }

    public class AvrPlayerPlaybackStats : SXPlayerPlaybackStats
    {
        public int TrackCount = 0;
        /// <summary>
        /// An empty array rather than null, here and after Reset, so readers can iterate it at
        /// once.
        /// </summary>
        public double[] PlaybackTimes = new double[0];
        public int TrackSwitchCount = 0;
        public int IncreaseQualityPacketCountFailedCount = 0;
        public int IncreaseQualityPacketLoadingSpeedFailedCount = 0;
        public int ChangeQualityReadFrameFailedCount = 0;
        public int ChangeQualitySendPacketFailedCount = 0;
        public int ChangeQualityReceiveFrameFailedCount = 0;

        public override void Reset()
        {
            base.Reset();
            TrackCount = 0;
            PlaybackTimes = new double[0];
            TrackSwitchCount = 0;
            IncreaseQualityPacketCountFailedCount = 0;
            IncreaseQualityPacketLoadingSpeedFailedCount = 0;
            ChangeQualityReadFrameFailedCount = 0;
            ChangeQualitySendPacketFailedCount = 0;
            ChangeQualityReceiveFrameFailedCount = 0;
        }
    }

    public class AvrPlayer : MonoBehaviourWithLog
    {
        protected readonly List<AvrPlayerTrack> tracks = new List<AvrPlayerTrack>();

        /// <summary>
        /// Raised inside OpenVideoAsync before it returns, with true when at least one URL was
        /// given. A handler added after the call misses it.
        /// </summary>
        public event Action<bool> VideoOpenCompleted;
        public event Action VideoReopenNeeded;

        public AvrPlayerVideoOpenParameters VideoOpenParameters { get; private set; } = new AvrPlayerVideoOpenParameters();
        public AvrPlayerPlaybackStats PlaybackStats { get; } = new AvrPlayerPlaybackStats();
        public AvrPlayerUpdateQualityMode UpdateQualityMode { get; set; } = AvrPlayerUpdateQualityMode.Auto;
        public bool UseHardwareAcceleration { get; set; }
        public bool IsHardwareAccelerated => false;
        public bool ForceSeekAfterVideoOpen { get; set; }
        public int Layer { get; set; }
        public double FrameRate { get; protected set; } = 29.97;
        public int FrameCount { get; protected set; }
        public Vector2Int FrameSize => Vector2Int.zero;
        public bool IsFrameRendered { get; protected set; }
        public float TargetFrame { get; set; }
        /// <summary>
        /// Reads 0 until SetTargetFrame has run with tracks present, then whatever TargetFrame
        /// holds.
        /// </summary>
        public float CurrentFrame => IsFrameRendered ? TargetFrame : 0;
        public float PlaybackSpeed { get; set; } = 1f;
        public int TrackCount => tracks.Count;
        public int MaxTrackIndex { get; set; } = int.MaxValue;
        public int CurrentTrackIndex { get; protected set; }
        /// <summary>
        /// The current index capped by MaxTrackIndex and floored at 0: current 3 with a cap of 1
        /// gives 1, and a negative cap gives 0. It is not checked against TrackCount, so
        /// TargetTrack is null past the end.
        /// </summary>
        public int TargetTrackIndex => Math.Min(CurrentTrackIndex, Math.Max(0, MaxTrackIndex));
        public AvrPlayerTrack CurrentTrack => CurrentTrackIndex < tracks.Count ? tracks[CurrentTrackIndex] : null;
        public AvrPlayerTrack TargetTrack => TargetTrackIndex < tracks.Count ? tracks[TargetTrackIndex] : null;
        public int CachedPacketCount => CurrentTrack?.CachedPacketCount ?? 0;

        /// <summary>
        /// Despite its name, this finishes before returning, event included. The default index is
        /// floored at 0 but not capped, so 5 with two URLs leaves CurrentTrack null. With a null
        /// list, the list is stored, the old tracks are cleared and the stats reset, and then the
        /// foreach throws.
        /// </summary>
        public void OpenVideoAsync(List<string> urls, int defaultTrackIndex, bool useHardwareAcceleration)
        {
            UseHardwareAcceleration = useHardwareAcceleration;
            VideoOpenParameters = new AvrPlayerVideoOpenParameters
            {
                VideoUrls = urls,
                DefaultTrackIndex = defaultTrackIndex,
                UseHardwareAcceleration = useHardwareAcceleration
            };
            tracks.Clear();
            PlaybackStats.Reset();
            foreach (var url in urls) tracks.Add(new AvrPlayerTrack { Url = url });
            // Set after Reset, which zeroes it.
            PlaybackStats.TrackCount = tracks.Count;
            CurrentTrackIndex = Math.Max(0, defaultTrackIndex);
            IsFrameRendered = false;
            VideoOpenCompleted?.Invoke(tracks.Count > 0);
        }

        /// <summary>Manual quality: one track down (a higher track index is a higher quality, up to MaxTrackIndex).</summary>
        public void DecreaseQuality() => SwitchTrack(CurrentTrackIndex - 1);

        public void IncreaseQuality() => SwitchTrack(CurrentTrackIndex + 1);

        /// <summary>
        /// Both quality steps end here. A switch is counted only when the clamped index differs
        /// from the current one.
        /// </summary>
        private void SwitchTrack(int index)
        {
            // The upper bound is min(last track, MaxTrackIndex), floored at 0 so that Math.Clamp
            // never gets a max below its min when there are no tracks. With 3 tracks, a cap of 1
            // and current 1, IncreaseQuality asks for 2, gets 1 and changes nothing.
            index = Math.Clamp(index, 0, Math.Max(0, Math.Min(tracks.Count - 1, MaxTrackIndex)));
            if (index == CurrentTrackIndex) return;
            CurrentTrackIndex = index;
            PlaybackStats.TrackSwitchCount++;
        }

        public void SetTargetFrame(float frame, bool smooth = true)
        {
            TargetFrame = frame;
            // Marks a frame as shown only when tracks exist; Initialized in AvrPlayerApp reads
            // this flag.
            IsFrameRendered = tracks.Count > 0;
        }
    }

    /// <summary>
    /// Turns the open result into two callbacks, and reports a reopen request as a failure.
    /// </summary>
    public class AvrPlayerOpenHandler
    {
        public Action VideoPrepared { get; set; }
        public Action VideoOpenFailed { get; set; }

        public void OnVideoOpenCompleted(bool success)
        {
            if (success) VideoPrepared?.Invoke();
            else VideoOpenFailed?.Invoke();
        }

        public void OnVideoReopenNeeded() => VideoOpenFailed?.Invoke();
    }
}
