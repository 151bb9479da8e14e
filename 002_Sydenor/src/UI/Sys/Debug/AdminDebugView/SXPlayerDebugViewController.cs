/*
 * After GetAvrPlayer has found a player under a training or video player screen, LateUpdate copies
 * that player's state into the debug view. The view's buttons step the player's quality down or
 * up, or toggle between automatic and manual quality.
 */
using NLog;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.VideoPlayer;
using Sydenor.UI.UIToolkit.Training;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using PeldaRia.Video.SXPlayer;
using UnityEngine;
using UnityEngine.Assertions;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
	public class SXPlayerDebugViewController : ViewController
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

		private SXPlayerDebugView view;
		private ScreenStack screensStack;
		/// <summary>
		/// Allows one search for each appearance of a video screen, and resets once no such screen
		/// is on the stack.
		/// </summary>
		private bool tryFindPlayer = true;
		private AvrPlayer player;

		protected override void Awake()
		{
			base.Awake();

			view = GetComponent<SXPlayerDebugView>();
			view.LeftButtonClicked = OnLeftButtonClick;
			view.LeftButtonLongClicked = OnLeftButtonLongClick;
			view.RightButtonClicked = OnRightButtonClick;
			view.RightButtonLongClicked = OnRightButtonLongClick;

			screensStack = UIController.Instance.ScreenStack;
		}

		public AvrPlayer GetAvrPlayer()
		{
			if (player != null)
			{
				return player;
			}

			if (!IsScreenWithVideoCreated())
			{
				tryFindPlayer = true;
				return null;
			}

			if (!tryFindPlayer)
			{
				return null;
			}

			tryFindPlayer = false;

			Log.Info("Searching for video game object...");

			GameObject go = GameObject.Find("Video");
			if (go == null)
			{
				go = GameObject.Find("VideoPlayer");
			}

			if (go == null)
			{
				return null;
			}

			player = go.GetComponentInChildren<AvrPlayer>(true);
			return player;
		}

		private void LateUpdate()
		{
			UpdateStats();
		}

		private void UpdateStats()
		{
			if (player == null)
			{
				return;
			}

			// The initialized state is applied every frame, and everything else only on even
			// frames.
			bool showTrack = player.TrackCount > 1;

			view.SetInitialized(player.IsFrameRendered, showTrack);

			if (Time.frameCount % 2 != 0)
			{
				return;
			}

			// Track numbers are one-based, so max index 1 of 3 tracks shows 2. An index not below
			// the count shows the count itself.
			int? maxTrackIndex = player.MaxTrackIndex < player.TrackCount ? GetTrackNumber(player.MaxTrackIndex) : player.TrackCount;

			view.SetHardwareAccelerated(player.IsHardwareAccelerated);
			view.SetTrackCount(player.TrackCount, maxTrackIndex);
			view.SetQuality(player.FrameSize.y, player.UpdateQualityMode == AvrPlayerUpdateQualityMode.Auto);
			view.SetSpeed(player.PlaybackSpeed);
			view.SetTrack(GetTrackNumber(player.CurrentTrackIndex), GetTrackNumber(player.TargetTrackIndex));
			view.SetGap(GetGap());
			// Cache counts are scaled against 400 packets, so 200 packets fills half the bar.
			view.SetCacheValue(player.CachedPacketCount / 400f);
			view.SetTargetCacheValue(GetTargetTrackCachedPacketCount() / 400f);
		}

		private bool IsScreenWithVideoCreated()
		{
			if (screensStack == null)
			{
				return false;
			}

			return screensStack.GetScreen(s => s is TrainingScreen || s is VideoPlayerScreen) != null;
		}

		private double GetGap()
		{
			if (player == null)
			{
				return 0;
			}

			float current = player.CurrentFrame;
			// int.MinValue marks an unknown frame, and the gap is then 0.
			if (current == int.MinValue)
			{
				return 0;
			}

			float target = player.TargetFrame;
			if (target == int.MinValue)
			{
				return 0;
			}

			return target - current;
		}

		private int GetTargetTrackCachedPacketCount()
		{
			// No target track, or one equal to the current track, gives 0, which leaves the
			// overlay empty.
			if (player.TargetTrack == null || player.TargetTrack == player.CurrentTrack)
			{
				return 0;
			}

			return player.TargetTrack.CachedPacketCount;
		}

		private int GetTrackNumber(int trackIndex)
		{
			// Negative indices pass through unchanged, so -1 stays -1 while 0 becomes 1.
			return trackIndex >= 0 ? trackIndex + 1 : trackIndex;
		}

		private void OnLeftButtonClick()
		{
			player?.DecreaseQuality();
		}

		private void OnLeftButtonLongClick()
		{
			ToggleQualityMode();
		}

		private void OnRightButtonClick()
		{
			player?.IncreaseQuality();
		}

		private void OnRightButtonLongClick()
		{
			ToggleQualityMode();
		}

		private void ToggleQualityMode()
		{
			if (player == null)
			{
				return;
			}

			player.UpdateQualityMode = player.UpdateQualityMode == AvrPlayerUpdateQualityMode.Manual
				? AvrPlayerUpdateQualityMode.Auto
				: AvrPlayerUpdateQualityMode.Manual
				;
		}
	}
}
