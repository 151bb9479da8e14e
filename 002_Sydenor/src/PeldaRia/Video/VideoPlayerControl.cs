/*
 * Keeps a video in step with a rider's position along a route. Each UpdateVideoPlaybackSpeed call
 * turns lap distance minus a camera follow distance into a target frame through IVideoSync. When
 * the route is visible enough, it refines that target through the ARRoute. It then either seeks,
 * when the shown frame is more than 200 distance units off, or sets a playback speed from rider
 * speed plus a catch-up term. FixTimeByFrame holds the video near one frame at quarter speed until
 * UnFixTime resumes distance tracking, and the player and all sources must be assigned before any
 * of these calls.
 */
using System;
using NLog;
using UnityEngine;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.AR;
using PeldaRia.Video.SXPlayer;

namespace PeldaRia.Video
{
	public class VideoPlayerControl
{
	/// <summary>
	/// Minimum seconds between two accepted playback speed changes.
	/// </summary>
	const float MinVideoPlaybackSpeedChangeInterval = 0.2f;
	const float MaxPlaybackSpeed = 3;
	/// <summary>
	/// Distance error above which the video seeks instead of adjusting speed; also the route
	/// distance over which start-of-route blending happens.
	/// </summary>
	const float MaxCameraDistanceError = 200;

	DateTime lastPlaybackSpeedChange = DateTime.MinValue;
	/// <summary>
	/// MinValue means the seek for the fixed frame has not yet been seen as finished.
	/// </summary>
	DateTime fixedTimeSeekFinished = DateTime.MinValue;
	float fixedTimeFrame = 0;
	int lapCount = 1;
	double lapLength = 0;

	/// <summary>
	/// Frame of fixed player.
	/// </summary>
	public float FixedVideoFrame { get { return fixedTimeFrame; } }

	/// <summary>
	/// Should player react now
	/// </summary>
	public bool AllowUpdate { get; set; } = true;

	/// <summary>
	/// The rider distance in lap.
	/// </summary>
	public IDistanceSource RiderDistance
	{
		get;
		set;
	}

	public IVideoPlayer VideoPlayer
	{
		get;
		private set;
	}

	/// <summary>
	/// Speed of the rider.
	/// </summary>
	public ISpeedSource RiderSpeed
	{
		get;
		set;
	}

	/// <summary>
	/// Holds distance -> time conversions for current video.
	/// </summary>
	public IVideoSync VideoSyncSource
	{
		get;
		set;
	}

	/// <summary>
	/// Route of video.
	/// </summary>
	public ARRoute Route { get; set; }

	/// <summary>
	/// Offset in frames between ride file and video file
	/// Applies a positive shift to video time.
	/// </summary>
	public int VideoFrameOffset { get; set; }

	/// <summary>
	/// Camera distance minus frame of the route curve.
	/// </summary>
	public float CameraFollowDistance { get; set; }

	public float CameraDistanceError { get; private set; }

	public bool IsTimeFixed { get; private set; }

	public float FrameIndexDistanceCorrection { get; private set; }

	public float ModelRouteDistanceOffset { get; private set; }
	public bool IsMultilap => lapCount > 1;

	public void SetVideoPlayer(IVideoPlayer player)
	{
		VideoPlayer = player;
	}

	public void SetMultiLap(int lapCount, double lapLength)
	{
		this.lapCount = lapCount;
		this.lapLength = lapLength;
	}

	public void FixTimeByDistance(float distance)
	{
		FixTimeByFrame(VideoSyncSource.GetVideoFrameAtDistance(distance));
	}

	public void FixTimeByFrame(float frame)
	{
		IsTimeFixed = true;
		fixedTimeFrame = frame;
		fixedTimeSeekFinished = DateTime.MinValue;
		if (VideoPlayer.IsPaused)
		{
			VideoPlayer.Resume();
		}

		// Speed is set before seeking because SetPlaybackSpeed is refused while a seek runs; 0.25
		// keeps the speed below 1, where UnityVideoPlayer blends frames.
		VideoPlayer.SetPlaybackSpeed(0.25f);
		VideoPlayer.Seek((long)frame, true);
	}

	public void UnFixTime()
	{
		IsTimeFixed = false;
		float frame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance);
		float videoSpeed = VideoSyncSource.AverageVideoSpeed(frame, frame);
		// Playback speed is rider speed over video speed at that frame, for example 8 / 10 = 0.8;
		// a zero video speed gives 0.
		float playbackSpeed = videoSpeed != 0 ? RiderSpeed.Speed / videoSpeed : 0;

		if (VideoPlayer.IsPaused)
		{
			VideoPlayer.Resume();
		}

		VideoPlayer.SetPlaybackSpeed(playbackSpeed);
		lastPlaybackSpeedChange = DateTime.UtcNow;
		VideoPlayer.Seek((long)frame, true);
	}

	void SkipVideoToDistance(float distance)
	{
		float videoFrame = VideoSyncSource.GetVideoFrameAtDistance(distance);
		SkipVideoToFrame((long)videoFrame);
	}

	void SkipVideoToFrame(long frame)
	{
		VideoPlayer.Seek(frame, false);
	}


	public void UpdateVideoPlaybackSpeed()
	{
		if (!AllowUpdate)
			return;

		if (IsTimeFixed)
		{
			if (VideoPlayer.IsSeeking)
				return;
			// The first update after the seek ends starts a 0.25 s wait before the frame check
			// below.
			if (fixedTimeSeekFinished == DateTime.MinValue)
			{
				fixedTimeSeekFinished = DateTime.UtcNow;
			}

			var fixSeekFinishDeltaTime = DateTime.UtcNow.Subtract(fixedTimeSeekFinished);
			if (fixSeekFinishDeltaTime.TotalSeconds < 0.25)
				return;
			// Pauses once the player has moved past the fixed frame.
			if (VideoPlayer.CurrentFrame > fixedTimeFrame)
				VideoPlayer.Pause();

			var vp = VideoPlayer as SydenorVideoPlayer.SydenorVideoPlayer;
			if (vp != null)
			{
				vp.TargetFrame = fixedTimeFrame;
			}
			else
			{
				var sx = VideoPlayer as AvrPlayerApp;
				if (sx != null)
					sx.TargetFrame = fixedTimeFrame;
			}

			VideoPlayer.UpdateCurrentFrame();
			FrameIndexDistanceCorrection = 0f;
			return;
		}

		float videoFrame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance);

		float cameraFollowDistance = CameraFollowDistance;

		// Near the route start the follow distance is blended from 6 at route distance 0 to
		// CameraFollowDistance at 200.
		if (RiderDistance.RouteDistance < MaxCameraDistanceError)
		{
			cameraFollowDistance = VTMath.Lerp(0, 6, MaxCameraDistanceError, CameraFollowDistance,
				RiderDistance.RouteDistance);
		}
		
		float distance = RiderDistance.LapDistance - cameraFollowDistance;
		// After the first lap, a point behind the lap start wraps around: lap distance 5 minus
		// follow 10 gives -5, plus a lapLength of 1000 gives 995.
		if (IsMultilap && RiderDistance.RouteDistance > RiderDistance.LapDistance && distance < 0)
		{
			distance += (float)lapLength;
		}

		//data map lag
		float dataMapOffset = 0;

		if (RiderDistance.RouteDistance < MaxCameraDistanceError)
		{
			// A negative frame means the camera point lies before the first video frame, so a
			// blended distance offset is subtracted near the start.
			float lv = VideoSyncSource.GetVideoFrameAtDistanceUnclamped(-cameraFollowDistance);
			if (lv < 0)
			{
				float frame = VTMath.Lerp(0, lv, MaxCameraDistanceError, 0, RiderDistance.RouteDistance);
				dataMapOffset = VideoSyncSource.GetDistanceForVideoFrameUnclamped(frame);
				distance -= dataMapOffset;
			}
		}

		float videoFrameTarget = VideoSyncSource.GetVideoFrameAtDistanceUnclamped(distance) + VideoFrameOffset;

		// The route-based target is used only when the route's visibility at the target frame
		// exceeds 10.
		if (Route != null && Route.GetVisibility(videoFrameTarget) > 10)
		{
			float routeStartFrame = VideoSyncSource.GetVideoFrameAtDistance(0f);
			float routeStartDistance = (float)Route.GetDistanceForFrame(routeStartFrame);

			//reversal offset
			float frame = VideoSyncSource.LastVideoFrame;
			// Ratio of route distance to sync distance over the whole video, used to convert the
			// follow distance into route units.
			float distanceScale = (((float)Route.GetDistanceForFrame(frame)) - routeStartDistance) / VideoSyncSource.LastDistance;
			float routeMatchingOffset = cameraFollowDistance * distanceScale;
			float routeDistanceTarget = ((float)Route.GetDistanceForFrame(videoFrame)) - routeMatchingOffset;


			//cut at start
			float dataMapOffset2 = 0;
			if (RiderDistance.RouteDistance < MaxCameraDistanceError)
			{
				float routeStartFrame2 = VideoSyncSource.GetVideoFrameAtDistance(0f);
				float routeStartDistance2 = (float)Route.GetDistanceForFrame(routeStartFrame2) - routeMatchingOffset;
				if (routeStartDistance2 < 0)
				{

					dataMapOffset2 = VTMath.Lerp(0, routeStartDistance2, MaxCameraDistanceError, 0, RiderDistance.RouteDistance);
					routeDistanceTarget -= dataMapOffset2;
				}
			}

			float routeFrameTarget = (float)Route.GetFrameAtDistance(routeDistanceTarget) + VideoFrameOffset;
			if (RiderDistance.RouteDistance < MaxCameraDistanceError)
			{
				// Near the start the two targets and offsets are blended by route distance;
				// further on, the route-based values replace them.
				videoFrameTarget = VTMath.Lerp(0, videoFrameTarget, MaxCameraDistanceError, routeFrameTarget, RiderDistance.RouteDistance);
				dataMapOffset = VTMath.Lerp(0, dataMapOffset, MaxCameraDistanceError, dataMapOffset2, RiderDistance.RouteDistance);
			}
			else
			{
				videoFrameTarget = routeFrameTarget;
				dataMapOffset = dataMapOffset2;
			}
		}

		ModelRouteDistanceOffset = -dataMapOffset;
		// Negative targets are clamped to frame 0.
		videoFrameTarget = Mathf.Max(0, videoFrameTarget);
		// Only these two player types accept a target frame; UpdateCurrentFrame is called for
		// every player.
		var player = VideoPlayer as SydenorVideoPlayer.SydenorVideoPlayer;
		if (player != null)
		{
			player.TargetFrame = videoFrameTarget; 
		}
		else
		{
			var sx = VideoPlayer as AvrPlayerApp;
			if (sx != null)
				sx.TargetFrame = videoFrameTarget;
		}
		VideoPlayer.UpdateCurrentFrame();
		

		float currentFrameDistance = VideoSyncSource.GetDistanceForVideoFrame(VideoPlayer.CurrentFrame - VideoFrameOffset);
		float frameOffset = videoFrameTarget - VideoPlayer.CurrentFrame;

		//filter extreme disctances in multilap with small frame position rider difference
		var currFrameFilterlerp = VTMath.Lerp(0, 1, 100, 0,( Mathf.Abs(frameOffset)));
		currFrameFilterlerp = Mathf.Clamp01(currFrameFilterlerp);
		frameOffset *= currFrameFilterlerp;


		FrameIndexDistanceCorrection =
			 frameOffset;
		CameraDistanceError = distance - currentFrameDistance;
		if (IsMultilap)
		{
			// In multi-lap mode, if the error measured one lap back is smaller and within 200, the
			// video counts as in sync and the update stops here.
			var alterDistanceError = distance - (currentFrameDistance + (float)lapLength);
			if (Math.Abs(alterDistanceError) < Math.Abs(CameraDistanceError) && Math.Abs(alterDistanceError) < MaxCameraDistanceError)
				return;
		}

		if (Math.Abs(CameraDistanceError) > MaxCameraDistanceError)
		{
			SkipVideoToDistance(distance);
			return;
		}

		var timeFromLastPlaybackChange = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange);
		// A negative interval, with the last change stamped in the future, does not block a
		// change.
		if (timeFromLastPlaybackChange.TotalSeconds >= 0 && timeFromLastPlaybackChange.TotalSeconds < MinVideoPlaybackSpeedChangeInterval)
			return;
		float lookaheadTime = 1f;
		float lookaheadDistance = lookaheadTime * RiderSpeed.Speed;
		float lookAheadDistanceError = distance + lookaheadDistance;

		float lookaheadVideoFrame = VideoPlayer.CurrentFrame - VideoFrameOffset + lookaheadTime * VideoPlayer.PlaybackSpeed * VideoPlayer.FrameRate;
		float lookaheadVideoDistance = VideoSyncSource.GetDistanceForVideoFrame(lookaheadVideoFrame);

		// Speed is changed only when the one-second lookahead would leave a larger error than the
		// current one.
		if (Math.Abs(lookAheadDistanceError - lookaheadVideoDistance) > Math.Abs(CameraDistanceError))
		{

			float lookaheadFrame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance + lookaheadDistance);
			float averageVideoSpeed = VideoSyncSource.AverageVideoSpeed(videoFrame, lookaheadFrame);
			float playbackSpeed = averageVideoSpeed != 0 ? RiderSpeed.Speed / averageVideoSpeed : 0;

			// Catch-up term: a gap of 30 frames at 29.97 fps adds about 0.5 to the speed.
			float playbackSpeedCorrection = (videoFrameTarget - VideoPlayer.CurrentFrame) / 2;
			playbackSpeed += playbackSpeedCorrection / VideoPlayer.FrameRate;
			playbackSpeed = Mathf.Clamp(playbackSpeed, 0, MaxPlaybackSpeed);

			// The timestamp is updated only when the player accepted the new speed.
			if (playbackSpeed != VideoPlayer.PlaybackSpeed && VideoPlayer.SetPlaybackSpeed(playbackSpeed))
				lastPlaybackSpeedChange = DateTime.UtcNow;
		}
	}

	static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
}

}
