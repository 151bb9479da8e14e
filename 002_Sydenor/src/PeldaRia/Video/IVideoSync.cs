/*
 * Converts between distance and video frame, clamped or unclamped, and averages video speed
 * between two frames.
 */
namespace PeldaRia.Video
{
	public interface IVideoSync
	{
		float LastVideoFrame { get; }
		float LastDistance { get; }
		float GetVideoFrameAtDistance(float distance);
		float GetVideoFrameAtDistanceUnclamped(float distance);
		float GetDistanceForVideoFrame(float frame);
		float GetDistanceForVideoFrameUnclamped(float frame);
		float AverageVideoSpeed(float startFrame, float endFrame);
	}
}
