/*
 * Read-only lap and route distances, both as floats.
 */
namespace PeldaRia.Video
{
	public interface IDistanceSource
	{
		float LapDistance { get; }
		float RouteDistance { get; }
	}
}
