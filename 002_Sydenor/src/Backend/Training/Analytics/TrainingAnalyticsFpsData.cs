namespace Sydenor.Backend.Training.Analytics
{
	/// <summary>
	/// Seconds spent in each frame-rate band during a session; the event rounds them to whole
	/// numbers.
	/// </summary>
	public class TrainingAnalyticsFpsData
	{
		public double From0To10Duration;
		public double From10To20Duration;
		public double From20To25Duration;
		public double From25To30Duration;
		public double From30ToInfDuration;
	}
}
