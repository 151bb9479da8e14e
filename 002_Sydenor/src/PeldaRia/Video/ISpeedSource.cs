namespace PeldaRia.Video
{
	public interface ISpeedSource
	{
		/// <summary> Meters per second. </summary>
		float Speed { get; }
	}
}
