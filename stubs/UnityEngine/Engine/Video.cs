// Stand-in for UnityEngine.Video (VideoPlayer): holds its settings and reports, as Unity does for a url it cannot open, that it cannot play: no video decoder is in this host.
using System;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoSource { VideoClip, Url }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoTimeReference { Freerun, InternalTime, ExternalTime }

    public sealed class VideoClip : Object
    {
        public double length { get; internal set; }
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }
        public string originalPath { get; internal set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);
        public event EventHandler prepareCompleted, started, loopPointReached, seekCompleted, frameDropped;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event TimeEventHandler clockResyncOccurred;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public Renderer targetMaterialRenderer { get; set; }
        public string targetMaterialProperty { get; set; } = "_MainTex";
        public VideoAspectRatio aspectRatio { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoTimeReference timeReference { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => !isPlaying;
        public bool canSetPlaybackSpeed => true;
        public long frame { get; set; } = -1;
        public double time { get; set; }
        public double clockTime => time;
        public ulong frameCount => 0;
        public float frameRate => 0;
        public double length => 0;
        public uint width => 0;
        public uint height => 0;
        public Texture texture => null;

        public void Prepare()
        {
            var what = source == VideoSource.Url ? url : clip ? clip.originalPath : null;
            Player.Post(() => errorReceived?.Invoke(this, $"VideoPlayer cannot play url : {what} (no video decoder in this host)"));
        }
        public void Play() { if (!isPrepared) Prepare(); }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; isPrepared = false; frame = -1; time = 0; }
        public void StepForward() { }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
    }
}
