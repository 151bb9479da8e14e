using UnityEngine;

namespace PeldaRia.Video
{
	public interface IVideoPlayer
	{
		bool Initialized { get; }
		float CurrentFrame { get; }
		float FrameRate { get; }
		float PlaybackSpeed { get; }
		bool IsPaused { get; }
		bool IsSeeking { get; }
		int CurrentQuality { get; }
		int StreamFrameCount { get; set; }
		/// <summary> The file holds the front pass and then the rear pass of a 360 video. </summary>
		bool Omnimode { get; set; }
		Renderer VideoRenderer { get; }

		void OpenVideo(string videoUrl, int streamFramesCount);
		void UpdateCurrentFrame();
		void Pause();
		void Resume();
		void StopVideo();
		bool SetPlaybackSpeed(float playbackSpeed);
		bool Seek(long frame, bool force = false);
		void SetVideoRendererEnabled(bool enabled);
	}
}
