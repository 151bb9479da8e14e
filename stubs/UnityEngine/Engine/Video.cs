// Stand-in for UnityEngine.Video (VideoPlayer): holds its settings and reports, as Unity does for a url it cannot open, that it cannot play: no video decoder is in this host.
using System;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted, seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => !isPlaying;
        public long frame { get; set; } = -1;
        public double time { get; set; }
        public double clockTime => time;
        /// <summary>
        /// frameRate, frameCount, length, width and height are always 0 in this stub, while Unity
        /// reports the opened clip's values once it is prepared.
        /// </summary>
        public float frameRate => 0;
        public ulong frameCount => 0;
        public double length => 0;
        public uint width => 0;
        public uint height => 0;

        public void Prepare()
        {
            Player.Post(() => errorReceived?.Invoke(this, $"VideoPlayer cannot play url : {url} (no video decoder in this host)"));
        }
        public void Play() { if (!isPrepared) Prepare(); }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; isPrepared = false; frame = -1; time = 0; }
    }
}
