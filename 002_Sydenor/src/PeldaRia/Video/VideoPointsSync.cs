/*
 * Maps between route distance and video frame by linear interpolation over sync points sorted by
 * distance, where frame equals point time times fps. A binary search finds the pair of points
 * around a query. The clamped methods return the end values outside that range, while the
 * Unclamped methods always use the first or last segment. Frame-to-distance lookups also
 * binary-search the times, so times must rise along with distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.Video
{
public class VideoPoint
{
	public float Distance { get; set; }
	public float Time { get; set; }
}

public class VideoPointsSync : IVideoSync
{
	const float DefaultFps = 29.97f;

	protected float[] videoDistances;
	protected float[] videoTimes;
	protected float fps;

	public int Count => videoDistances.Length;
	public float LastVideoFrame => videoTimes[videoTimes.Length - 1] * fps;
	public float LastDistance => videoDistances[videoDistances.Length - 1];


	public VideoPointsSync(IEnumerable<VideoPoint> videoPoints, float fps = DefaultFps)
	{
		var ls = videoPoints.ToList();
		// Points are sorted by distance, and later points with an equal distance are dropped; the
		// list must be non-empty because ls[0] is read.
		ls.Sort((x, y) => x.Distance.CompareTo(y.Distance));
		var px = ls[0];
		for (int i = 1; i < ls.Count; i++)
		{
			var v = ls[i];
			if (v.Distance == px.Distance)
			{
				ls.RemoveAt(i);
				i--;
			}
			else
			{
				px = v;
			}
		}

		videoDistances = ls.Select(x => x.Distance).ToArray();
		videoTimes = ls.Select(x => x.Time).ToArray();
		this.fps = fps;
	}

	public float GetVideoSpeedAtDistance(float distance)
	{
		int index = IndexOfVideoPointForDistance(distance);
		if (index == 0)
			return 0;
		if (index == Count)
			return 0;
		// Speed in distance per second between the two points around the query.
		return (videoDistances[index] - videoDistances[index - 1]) /
						(videoTimes[index] - videoTimes[index - 1]);
	}

	public int IndexOfVideoPointForDistance(float distance)
	{
		// A miss returns the complement of the insertion point: the index of the first larger
		// entry, 0 before the first entry and Count after the last.
		int i = Array.BinarySearch(videoDistances, distance);
		if (i < 0)
			return ~i;
		return i;
	}

	public int IndexOfVideoPointForTime(float time)
	{
		int i = Array.BinarySearch(videoTimes, time);
		if (i < 0)
			return ~i;
		return i;
	}
	
	public float GetVideoFrameAtDistance(float distance)
	{
		int index = IndexOfVideoPointForDistance(distance);
		if (index == 0)
			return videoTimes[0] * fps;
		if (index == Count)
			return videoTimes[Count - 1] * fps;

		// Example: distances 0 and 100 with times 0 and 4, and a distance of 25, give a blend of
		// 0.25, a time of 1 s and frame 29.97.
		float lerp = Mathf.InverseLerp(videoDistances[index - 1], videoDistances[index], distance);
		return Mathf.Lerp(videoTimes[index - 1], videoTimes[index], lerp) * fps;
	}

	public float GetVideoFrameAtDistanceUnclamped(float distance)
	{
		// With a single point there is no segment, so its frame is returned.
		if (Count < 2)
			return videoTimes[0] * fps;
		int index = IndexOfVideoPointForDistance(distance);
		// Clamping the index to a real segment lets the VTMath interpolation continue that segment
		// past either end.
		index = Mathf.Clamp(index, 1, Count - 1);

		float lerp = VTMath.InverseLerp(videoDistances[index - 1], videoDistances[index], distance);
		return VTMath.Lerp(videoTimes[index - 1], videoTimes[index], lerp) * fps;
	}

	public float GetDistanceForVideoFrame(float frame)
	{
		float time = frame / fps;
		int index = IndexOfVideoPointForTime(time);
		if (index == 0)
			return videoDistances[0];
		if (index == Count)
			return videoDistances[Count - 1];

		float lerp = Mathf.InverseLerp(videoTimes[index - 1], videoTimes[index], time);
		return Mathf.Lerp(videoDistances[index - 1], videoDistances[index], lerp);
	}

	public float GetDistanceForVideoFrameUnclamped(float frame)
	{
		if (Count < 2)
			return videoDistances[0];
		
		float time = frame / fps;
		int index = IndexOfVideoPointForTime(time);
		index = Mathf.Clamp(index, 1, Count - 1);

		float lerp = VTMath.InverseLerp(videoTimes[index - 1], videoTimes[index], time);
		return VTMath.Lerp(videoDistances[index - 1], videoDistances[index], lerp);
	}

	public float AverageVideoSpeed(float startFrame, float endFrame)
	{
		// Equal frames would divide by zero, so the speed at that point is used instead.
		if (startFrame == endFrame)
			return GetVideoSpeedAtDistance(GetDistanceForVideoFrame(startFrame));
		// Distance change times fps over frame change gives distance per second.
		return ((GetDistanceForVideoFrame(endFrame) - GetDistanceForVideoFrame(startFrame)) *
						(fps / (endFrame - startFrame)));
	}
}
}
