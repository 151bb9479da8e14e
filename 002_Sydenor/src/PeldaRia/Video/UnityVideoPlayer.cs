/*
 * Wraps a Unity VideoPlayer that decodes into two alternating render textures, which LateUpdate
 * passes to a frame-interpolation material on a child quad as the current and previous frame.
 * Awake creates the player and the quad, and OpenVideo starts preparing a URL. The textures are
 * built lazily by LateUpdate once the player reports it is prepared. Seek raises a seeking flag
 * that the seekCompleted event or a two-second timeout clears, and a forced seek asked for
 * meanwhile is queued in forceSeekFrame and replayed afterwards. In Omnimode, frames at and beyond
 * StreamFrameCount form a rear part that IntendedRear redirects seeks into.
 */
using System;
using UnityEngine;
using NLog;
using UnityEngine.Video;
using PeldaRia.UI.Controller;

namespace PeldaRia.Video
{
	public class UnityVideoPlayer : MonoBehaviourWithLog, IVideoPlayer
	{
		/// <summary>
		/// Fallback rate used until VideoPrepareAction reads the real frame rate from the prepared
		/// player.
		/// </summary>
		const float DefaultFps = 29.97f;
		
		public float FrameRate { get; private set; } = DefaultFps;

		VideoPlayer videoPlayer;

		/// <summary>
		/// Value for the shader's _MaxDisplacement, chosen from the encoded width in
		/// VideoPrepareAction; it stays 0 for unrecognized widths.
		/// </summary>
		int displacement;

		bool interpolate;
		bool useFlow;

		/// <summary>
		/// The player's targetTexture always points at one of these two buffers, and switchBuffer
		/// records which one received the newest frame.
		/// </summary>
		RenderTexture currentTexture;
		RenderTexture previousTexture;

		bool switchBuffer;
		/// <summary>
		/// Index of the last frame reported by frameReady; StopVideo resets it to -1.
		/// </summary>
		long frameIndex;
		/// <summary>
		/// Frames received since the last seek started; it only grows while no seek is running.
		/// </summary>
		long afterSeekRecievedFrames;
		bool seeking;

		Vector2Int videoResolution = Vector2Int.zero;
		Vector2Int textureResolution = Vector2Int.zero;

		bool shouldBePaused = true;
		/// <summary>
		/// -1 means no forced seek is queued.
		/// </summary>
		long forceSeekFrame = -1;

		private bool intendedRear;

		struct ShaderID
		{
			/// <summary>
			/// Property IDs are resolved once and reused every frame in LateUpdate.
			/// </summary>
			public static int previousFrame = Shader.PropertyToID("_PreviousFrame");
			public static int currentFrame = Shader.PropertyToID("_CurrentFrame");
			public static int displacement = Shader.PropertyToID("_MaxDisplacement");
			public static int shift = Shader.PropertyToID("_Shift");
			public static int flip = Shader.PropertyToID("_Flip");
			public static int videoResolution = Shader.PropertyToID("_VideoResolution");
			public static int textureResolution = Shader.PropertyToID("_TextureResolution");
			public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
		}

		struct ShaderKeyword
		{
			public static string interpolate = "INTERPOLATE";
			public static string useFlow = "USE_FLOW";
		}

		void Awake()
		{
			// The player is added here, so every later member can assume videoPlayer exists;
			// frameReady events are enabled because they drive the buffer swapping.
			videoPlayer = gameObject.AddComponent<VideoPlayer>();
			videoPlayer.playOnAwake = false;
			videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
			videoPlayer.sendFrameReadyEvents = true;
			videoPlayer.frameReady += VideoPlayer_frameReady;
			videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
			videoPlayer.errorReceived += VideoPlayer_errorReceived;

			videoPlayer.renderMode = VideoRenderMode.MaterialOverride;

			GameObject video = GameObject.CreatePrimitive(PrimitiveType.Quad);
			video.name = "VideoMesh";
			video.layer = 9;
			// The collider is dropped and only the mesh renderer is kept.
			Destroy(video.GetComponent<MeshCollider>());
			VideoRenderer = video.GetComponent<MeshRenderer>();
			video.transform.parent = transform;

			VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
		}

		void OnDisable()
		{
			ReleaseRenderTextrures();
		}

		void OnDestroy()
		{
			// The material was created with new Material in Awake, so this component owns it and
			// destroys it.
			Destroy(VideoRenderer.material);
		}

		/// <summary>
		/// Both textures exist only between Initialize and ReleaseRenderTextrures, for example not
		/// after StopVideo.
		/// </summary>
		public bool Initialized => currentTexture != null && previousTexture != null;

		/// <summary>
		/// Empty here; VideoPlayerControl calls it through IVideoPlayer after each target-frame
		/// update.
		/// </summary>
		public void UpdateCurrentFrame()
		{
		}

		float LocalCurrentFrame
		{
			get
			{
				// Falls back to the decoded frame index when the clock has not started or runs
				// more than two frames ahead of the decoded frame, as right after a seek.
				if (videoPlayer.clockTime <= 0 || Shift > 2f)
				{
					return frameIndex;
				}

				// For example, a clockTime of 2.0 s at 29.97 fps gives frame 59.94.
				return (float)videoPlayer.clockTime * FrameRate;
			}
		}

		public float CurrentFrame
		{
			get
			{
				// Folds rear-part frames back to front numbering: with StreamFrameCount 1000,
				// local frame 1250 reports 250.
				if(LocalCurrentFrame >= StreamFrameCount)
					return LocalCurrentFrame - StreamFrameCount;
				return LocalCurrentFrame;
			}
		}

		public bool Omnimode { get; set; }
		public bool HasOpticalFlow { get; private set; }
		public float PlaybackSpeed => videoPlayer.playbackSpeed;

		public Renderer VideoRenderer { get; private set; }

		public bool IsPaused => shouldBePaused;

		public bool IsSeeking => seeking;

		/// <summary>
		/// How far the playback clock is ahead of the last decoded frame, in frames; LateUpdate
		/// uses it as the blend weight.
		/// </summary>
		float Shift => (float)(videoPlayer.clockTime * FrameRate) - frameIndex;

		bool Interpolate
		{
			get => interpolate;
			set
			{
				if (interpolate == value) return;
				interpolate = value;
				SetShaderKeywords();
			}
		}

		bool UseFlow
		{
			get => useFlow;
			set
			{
				if (useFlow == value) return;
				useFlow = value;
				SetShaderKeywords();
			}
		}

		public float FrameOffset => 0;
		public bool IntendedRear
		{
			get
			{
				return intendedRear;
			}
			set
			{
				if (intendedRear == value) return;
				intendedRear = value;
				// Seeks again to the same front-relative frame so that Seek adds or omits the
				// StreamFrameCount offset for the new side; force queues it if a seek is running.
				Seek((int)CurrentFrame, true);
			}
		}

		public bool IsRear => Omnimode && LocalCurrentFrame >= StreamFrameCount;

		public int StreamFrameCount { get; set; }

		public int CurrentQuality => videoResolution.y;


		/// <summary>
		/// Stopping first releases the old textures, so LateUpdate rebuilds them at the new video's
		/// size once Prepare finishes.
		/// </summary>
		public void OpenVideo(string videoUrl, int streamFramesCount)
		{
			StreamFrameCount = streamFramesCount;
			StopVideo();
			videoPlayer.url = videoUrl;
			videoPlayer.Prepare();
		}

		public void Pause()
		{
			// During a seek the player is left running; frameReady applies the requested pause
			// once the seek has settled.
			if (!seeking)
				videoPlayer.Pause();
			
			shouldBePaused = true;
		}

		public void Resume()
		{
			videoPlayer.Play();
			shouldBePaused = false;
		}

		public void StopVideo()
		{
			videoPlayer.Stop();
			frameIndex = -1;
			ReleaseRenderTextrures();
		}

		public bool SetPlaybackSpeed(float playbackSpeed)
		{
			// Refused while seeking because Seek forces speed 1 until the seek ends.
			if (videoPlayer.playbackSpeed == playbackSpeed || seeking)
				return false;
			
			videoPlayer.playbackSpeed = playbackSpeed;
			return true;
		}

		DateTime lastSeek = DateTime.MinValue;

		/// <summary>
		/// Returns false when no seek was started, either because one is running or because the
		/// last seek was less than a second ago.
		/// </summary>
		public bool Seek(long frame, bool force = false)
		{
			if (IntendedRear)
			{
				// Rear frames are addressed in the second part: front frame 250 with
				// StreamFrameCount 1000 becomes 1250.
				frame += StreamFrameCount;
			}
			if (seeking)
			{
				if (force)
					forceSeekFrame = IntendedRear ? frame - StreamFrameCount : frame;
				return false;
			}
			
			var timeFromPreviousSeek = DateTime.UtcNow.Subtract(lastSeek);
			// Any seek within one second of the previous one is dropped; only seekCompleted clears
			// lastSeek, letting a queued forced seek through.
			if (timeFromPreviousSeek.TotalSeconds < 1)
			{
				return false;
			}
			
			// Resetting the counter makes frameReady copy the first new frame into currentTexture
			// and wait before restoring the pause state.
			afterSeekRecievedFrames = 0;
			videoPlayer.playbackSpeed = 1;

			if (videoPlayer.isPaused)
			{
				videoPlayer.Play();
			}
			
			seeking = true;
			lastSeek = DateTime.UtcNow;

			if (log.IsInfoEnabled)
				log.Info("Perform seek to frame = {Frame} time = {Time}", frame, TimeSpan.FromSeconds(frame / FrameRate));
			videoPlayer.frame = frame;

			return true;
		}

		void Initialize()
		{
			if (Initialized) return;
			if (!videoPlayer.isPrepared) return;

			// Textures take the encoded frame size, which for the recognized widths is larger than
			// videoResolution.
			int textureWidth = (int)videoPlayer.width;
			int textureHeight = (int)videoPlayer.height;

			currentTexture = new RenderTexture(textureWidth, textureHeight, 0, RenderTextureFormat.ARGB32)
			{
				antiAliasing = 1,
				autoGenerateMips = false,
				useMipMap = false
			};

			previousTexture = new RenderTexture(textureWidth, textureHeight, 0, RenderTextureFormat.ARGB32)
			{
				antiAliasing = 1,
				autoGenerateMips = false,
				useMipMap = false
			};

			currentTexture.Create();
			previousTexture.Create();

			// The first decoded frame lands in previousTexture, matching switchBuffer = false.
			videoPlayer.targetTexture = previousTexture;

			switchBuffer = false;
			textureResolution = new Vector2Int(textureWidth, textureHeight);

			// Must run before the shader vectors below, because it fills videoResolution and
			// displacement.
			VideoPrepareAction();

			VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(textureWidth, textureHeight));
			VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
			// Screen size is read only here, at initialization.
			VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
			VideoRenderer.material.SetInt(ShaderID.displacement, displacement);
		}

		void LateUpdate()
		{
			// Initialization is retried every frame until the player is prepared; nothing else
			// runs before that.
			if (!Initialized)
			{
				Initialize();
				return;
			}

			if (seeking)
			{
				var lastSeekTimeFromSeek = DateTime.UtcNow.Subtract(lastSeek);
				// Clears a seek whose seekCompleted never arrived within two seconds and replays
				// any queued forced seek.
				if (lastSeekTimeFromSeek.TotalSeconds > 2)
				{
					seeking = false;
					if (forceSeekFrame >= 0)
					{
						Seek(forceSeekFrame);
						forceSeekFrame = -1;
					}
					log.Info("Seeking timeout...");
				}
			}

			float shift = Shift;
			// Blending is used only below normal speed and while the clock leads the decoded frame
			// by less than 2 frames; a shift of 1.3 is clamped to 1.
			if (Interpolate && shift < 2 && PlaybackSpeed < 1)
			{
				UseFlow = videoResolution != textureResolution;
				shift = Mathf.Clamp01(shift);
				VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
			}
			else
			{
				UseFlow = false;
			}

			// The texture that most recently received a frame feeds _CurrentFrame, and the other
			// one feeds _PreviousFrame.
			VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousTexture : currentTexture);
			VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? currentTexture : previousTexture);
		}


		void VideoPrepareAction()
		{
			videoPlayer.controlledAudioTrackCount = 0;
			videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
			FrameRate = videoPlayer.frameRate;

			// Known encoded widths map to a smaller video resolution and displacement and enable
			// optical flow; any other width uses the full frame size with flow off.
			if (videoPlayer.width == 1688)
			{
				videoResolution = new Vector2Int(1280, 720);
				displacement = 40;
				HasOpticalFlow = true;
			}
			else if (videoPlayer.width == 2528)
			{
				videoResolution = new Vector2Int(1920, 1080);
				displacement = 64;
				HasOpticalFlow = true;
			}
			else if (videoPlayer.width == 3372)
			{
				videoResolution = new Vector2Int(2560, 1440);
				displacement = 128;
				HasOpticalFlow = true;
			}
			else if (videoPlayer.width == 1264)
			{
				videoResolution = new Vector2Int(960, 540);
				HasOpticalFlow = true;
				displacement = 32;
			}
			else
			{
				videoResolution = new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
				HasOpticalFlow = false;
			}

			// Both setters update shader keywords only when their value actually changes.
			Interpolate = UseFlow = HasOpticalFlow;
			videoPlayer.Play();
		}

		void ReleaseRenderTextrures()
		{
			if (currentTexture != null)
			{
				currentTexture.Release();
				currentTexture = null;
			}

			if (previousTexture != null)
			{
				previousTexture.Release();
				previousTexture = null;
			}
		}

		void SetShaderKeywords()
		{
			if (Interpolate)
			{
				VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
			}
			else
			{
				VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
			}


			// The flow keyword also requires the encoded texture to differ from the video
			// resolution.
			if (UseFlow && videoResolution != textureResolution)
			{
				VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
			}
			else
			{
				VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
			}
		}


		void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
		{
			// Frames that arrive before the textures exist are ignored.
			if (!Initialized)
				return;
			frameIndex = frameIdx;

			if (afterSeekRecievedFrames == 0)
			{
				// On the first frame after a seek, or after initialization, the frame just written
				// is also copied into currentTexture.
				Graphics.Blit(videoPlayer.targetTexture, currentTexture);
			}

			// Decoding alternates between the two buffers on every frame.
			videoPlayer.targetTexture = switchBuffer ? previousTexture : currentTexture;
			switchBuffer = !switchBuffer;

			// The requested pause or play state is restored only after more than one frame has
			// arrived since the seek ended.
			if (!seeking && afterSeekRecievedFrames > 1)
			{
				if (shouldBePaused)
				{
					videoPlayer.Pause();
				}
				else
				{
					videoPlayer.Play();
				}
			}

			if (!seeking)
				afterSeekRecievedFrames++;
		}

		void VideoPlayer_seekCompleted(VideoPlayer source)
		{
			seeking = false;
			log.Info("Seek finished");
			if (forceSeekFrame >= 0)
			{
				// Clearing lastSeek lets the queued forced seek bypass the one-second throttle in
				// Seek.
				lastSeek = DateTime.MinValue;
				Seek(forceSeekFrame);
				forceSeekFrame = -1;
				return;
			}
			// Resumes playback after the seek; frameReady pauses again later if shouldBePaused is
			// set.
			videoPlayer.Play();
		}

		void VideoPlayer_errorReceived(VideoPlayer source, string message)
		{
			if (message.Contains("VideoPlayer cannot play url"))
			{
				// ignore it, called when player doesnt release old frame and new one is not coming.
				log.Warn("VideoPlayer error: {Message}", message);
				return;
			}
			
			log.Error("VideoPlayer error: {Message}", message);
		}

		public void SetVideoRendererEnabled(bool enabled)
		{
			VideoRenderer.enabled = enabled;
		}
	}
}
