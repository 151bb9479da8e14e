/*
 * Pauses and resumes the AR controller and the route video together, skipping whichever one is
 * null. In both operations the AR controller is handled before the video.
 */
using Sydenor.UI.Sys.Video;
using Sydenor.UI.Training.AR;

namespace Sydenor.UI.Training
{
	public class TrainingPlaybackHelper
	{
		public TrainingPlaybackHelper(RouteVideo video, TrainingARController arController)
		{
			this.video = video;
			this.arController = arController;
		}

		public void Resume()
		{
			if (this.arController != null)
			{
				this.arController.Resume();
			}

			if (this.video != null)
			{
				this.video.VideoPlayer.Resume();
			}
		}

		public void Pause()
		{
			if (this.arController != null)
			{
				this.arController.Pause();
			}

			if (this.video != null)
			{
				this.video.VideoPlayer.Pause();
			}
		}

		private readonly RouteVideo video;
		private readonly TrainingARController arController;
	}
}
