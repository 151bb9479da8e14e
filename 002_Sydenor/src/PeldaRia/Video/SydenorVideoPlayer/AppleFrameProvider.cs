/*
 * Plays video through a native plugin called over P/Invoke and turns its decoded frames into a
 * Unity texture. Awake initializes the plugin and registers a static prepare callback, which
 * forwards to the instance stored by the most recent Awake. OpenVideo starts asynchronous
 * preparation, and the callback then either marks the player prepared or raises NeedReset. Setting
 * TargetFrame asks the plugin to step or seek toward that frame. The caller polls
 * TryUpdateTexture, which wraps the plugin's luma and chroma plane textures, converts them from
 * YUV to RGB into TargetTexture with a material blit, and clears the pending request, re-seeking
 * if nothing arrives for a while.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using NLog;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    public class AppleFrameProvider : MonoBehaviourWithLog, IFrameProvider
    {
        public RenderTexture TargetTexture { get; set; }
        public bool FirstFrameRecieved { get; private set; }
        public bool NeedFlip => false;
        public bool NeedReset { get; private set; }
        public Vector2Int FrameSize { get; private set; } = Vector2Int.zero;

        /// <summary>
        /// The value is always stored, but the move is skipped while the player is unprepared or an
        /// earlier move is still waiting for its texture; only a later set or the recovery path in
        /// TryUpdateTexture acts on it.
        /// </summary>
        public float TargetFrame { get => targetFrame; set { targetFrame = value; TryMoveToTargetFrame(); } }
        public int FrameIndex { get; private set; }
        public float RecommendedPlaybackSpeed { get; set; }

        /// <summary>
        /// This is true only when the logger has debug level enabled and the flag is also set.
        /// </summary>
        public bool Debug { get => log.IsDebugEnabled && debug; set => debug = value; }

        /// <summary>
        /// Frame numbers are converted to seconds with this fixed rate for seeking; for example,
        /// frame 300 becomes 300 / 29.97 ≈ 10.01 s.
        /// </summary>
        private const float VideoFps = 29.97f;
        private const float RecoveringInterval = 5f;
        private const string ImportDLLName = "AppleVideoPlayerPlugin";

        delegate void CallbackFunction(bool success, string error);

        /// <summary>
        /// This is static because the native callback is static; it holds whichever instance ran
        /// Awake last, so callbacks reach only that one.
        /// </summary>
        private static AppleFrameProvider instance;
        private Material materialYUVToRGB;
        private bool debug = false;

        private float targetFrame;
        /// <summary>
        /// This is true from a step or seek request until a texture arrives, and while set it
        /// blocks further moves.
        /// </summary>
        private bool isWaitingForTexture;
         
        private TimeSpan lastTargetFrameChanged;
        private float lastTargetFrame;

        private bool isInitialized;
        private bool isPrepared;
        private bool isPreparing;

        private Texture2D chromaTexture;
        private Texture2D lumaTexture;

        [MonoPInvokeCallback(typeof(CallbackFunction))]
        private static void PrepareCallback(bool success, string error)
        {
            if (success)
            {
                instance.PrepareCompleted();
            }
            else
            {
                instance.PrepareFailed(error);
            }
        }

        private void Awake()
        {
            instance = this;

            // If this fails, the callback is not registered and the material is not created, so
            // every OpenVideo call logs an error and returns.
            isInitialized = _Initialize(gameObject.name);
            if (!isInitialized)
            {
                log.Error("Video player initialization failed on native call CVMetalTextureCacheCreate.");
                return;
            }

            RegisterPrepareCallback(PrepareCallback);

            materialYUVToRGB = new Material(Shader.Find("Hidden/Sydenor/AppleVideoPlayer/YUVtoRGB"));
        }

        public void OpenVideo(string videoUrl)
        {
            if (!isInitialized)
            {
                log.Error("Unable to open video. Video player is not initialized.");
                return;
            }

            if (isPreparing)
            {
                log.Warn("Opening video is already in progress.");
                return;
            }

            log.Info("Opening video {Uri}", videoUrl);

            isPreparing = true;
            isPrepared = false;
            NeedReset = false;

            _Prepare(videoUrl);

            // This is cleared after the native prepare call has been issued, and TryUpdateTexture
            // sets it again once the first frame is drawn.
            FirstFrameRecieved = false;
        }
        /// <summary>
        /// This is empty; frames reach the output only through the blit in TryUpdateTexture.
        /// </summary>
        public void Render(Texture outputTexture)
        {
        }
        public Texture RenderByReference(Texture newReferenceTexture)
        {
            return null;
        }
        public Texture CreateOutputTexture()
        {
            // The texture is sized from FrameSize, which stays 0x0 until PrepareCompleted fills
            // it.
            RenderTexture outputTexture = new RenderTexture(FrameSize.x, FrameSize.y, 0, RenderTextureFormat.ARGB32);
            outputTexture.wrapMode = TextureWrapMode.Clamp;
            outputTexture.useMipMap = false;
            outputTexture.Create();
            return outputTexture;
        }

        /// <summary>
        /// On success, targetFrame returns the frame requested by the last move rather than
        /// FrameIndex; it is 0 whenever false is returned.
        /// </summary>
        public bool TryUpdateTexture(out float targetFrame)
        {
            targetFrame = 0;

            if (!isPrepared)
            {
                return false;
            }

            if (_UpdateTexture())
            {
                long chromaTextureID = _GetChromaTextureID();
                if (chromaTextureID >= 0)
                {
                    if (chromaTexture == null)
                    {
                        // This wraps the native handle once, and later frames only swap the handle
                        // through UpdateExternalTexture. A negative ID leaves the previous texture
                        // bound.
                        chromaTexture = Texture2D.CreateExternalTexture(16, 16, TextureFormat.RGB24, false, false, (IntPtr)chromaTextureID);
                    }
                    else
                    {
                        chromaTexture.UpdateExternalTexture((IntPtr)chromaTextureID);
                    }
                }

                long lumaTextureID = _GetLumaTextureID();
                if (lumaTextureID >= 0)
                {
                    if (lumaTexture == null)
                    {
                        lumaTexture = Texture2D.CreateExternalTexture(16, 16, TextureFormat.R8, false, false, (IntPtr)lumaTextureID);
                    }
                    else
                    {
                        lumaTexture.UpdateExternalTexture((IntPtr)lumaTextureID);
                    }
                }

                FrameIndex = _GetFrameIndex();

                materialYUVToRGB.SetTexture(ShaderID.chromaTexture, chromaTexture);
                materialYUVToRGB.SetTexture(ShaderID.lumaTexture, lumaTexture);

                if (TargetTexture != null)
                {
                    // With a null source, the shader reads the plane textures bound above. If
                    // TargetTexture is null, nothing is drawn, yet the frame still counts as
                    // received.
                    Graphics.Blit(null, TargetTexture, materialYUVToRGB);
                }

                isWaitingForTexture = false;   
                targetFrame = lastTargetFrame;
                FirstFrameRecieved = true;

                return true;
            }
            else
            {
                // For example, if a request made at 10 s has no texture by 15.1 s, the code
                // re-seeks and resets the timer, so it retries every 5 s until a frame arrives.
                if (isWaitingForTexture)
                {
                    var now = Clock.Now;
                    if ((now - lastTargetFrameChanged).TotalSeconds > RecoveringInterval)
                    {
                        log.Info("Playback recovering attempt...");

                        SeekToFrame(TargetFrame);
                        lastTargetFrameChanged = now;
                    }
                }

                return false;
            }
        }

        private bool TryMoveToTargetFrame()
        {
            if (!isPrepared)
            {
                return false;
            }

            if (isWaitingForTexture)
            {
                return false;
            }

            // Ceiling rounding means a target of 41.2 with FrameIndex 40 gives 2 frames to step. A
            // target of 300 from frame 10 gives 290, which is at least 150, so the code seeks
            // instead; negative distances step backward under the same limit.
            int restFrames = Mathf.CeilToInt(TargetFrame) - FrameIndex;
            if (restFrames == 0)
            {
                return false;
            }

            const int MaxFramesForSoftSeek = 150;

            if (Math.Abs(restFrames) < MaxFramesForSoftSeek)
            {
                _NextFrame(restFrames);
            }
            else
            {
                SeekToFrame(TargetFrame);
            }

            // This is set after either path, so no new move starts until TryUpdateTexture gets a
            // frame or the recovery seek runs.
            isWaitingForTexture = true;
            lastTargetFrame = TargetFrame;
            lastTargetFrameChanged = Clock.Now;

            return true;
        }

        private void SeekToFrame(float frame)
        {
            float time = frame / VideoFps;
            _Seek(time);
        }

        #region Video Player
        [DllImport(ImportDLLName)]
        private static extern bool _Initialize(string videoPlayerObjectName);
        [DllImport(ImportDLLName)]
        private static extern void _Prepare(string url);
        [DllImport(ImportDLLName)]
        private static extern int _GetWidth();
        [DllImport(ImportDLLName)]
        private static extern int _GetHeight();
        [DllImport(ImportDLLName)]
        private static extern int _GetFrameIndex();
        [DllImport(ImportDLLName)]
        private static extern double _GetDuration();
        [DllImport(ImportDLLName)]
        private static extern double _GetCurrentTime();
        [DllImport(ImportDLLName)]
        private static extern bool _UpdateTexture();
        [DllImport(ImportDLLName)]
        private static extern void _NextFrame(int frames);
        [DllImport(ImportDLLName)]
        private static extern void _Seek(double time);
        [DllImport(ImportDLLName)]
        private static extern long _GetChromaTextureID();
        [DllImport(ImportDLLName)]
        private static extern long _GetLumaTextureID();
        #endregion

        #region Video Player Callbacks
        [DllImport(ImportDLLName)]
        private static extern void RegisterPrepareCallback(CallbackFunction callback);
        #endregion

        private void PrepareCompleted()
        {
            int width = _GetWidth();
            int height = _GetHeight();
            FrameSize = new Vector2Int(width, height);
            // Starting at -1 means a first target of 0 gives ceil(0) - (-1) = 1, so one frame is
            // stepped rather than the request being skipped.
            FrameIndex = -1;
            isWaitingForTexture = false;
            lastTargetFrame = 0;
            lastTargetFrameChanged = default;
            isPrepared = true;
            isPreparing = false;
            NeedReset = false;

            log.Info("Video has been successfully prepared (width: {Width} px, height: {Height} px)", width, height);
        }

        private void PrepareFailed(string error)
        {
            FrameSize = Vector2Int.zero;
            FrameIndex = -1;
            isWaitingForTexture = false;
            lastTargetFrame = 0;
            lastTargetFrameChanged = default;
            isPrepared = false;
            isPreparing = false;
            // This tells the caller that the video must be opened again; OpenVideo clears it.
            NeedReset = true;

            if (error != null)
            {
                log.Error("Video player prepare failed: {Error}", error);
            }
            else
            {
                log.Error("Video player prepare failed.");
            }
        }

        /// <summary>
        /// The shader property IDs are looked up once and reused on every frame.
        /// </summary>
        private struct ShaderID
        {
            public static int chromaTexture = Shader.PropertyToID("_ChromaTexture");
            public static int lumaTexture = Shader.PropertyToID("_LumaTexture");
        }
    }
}
