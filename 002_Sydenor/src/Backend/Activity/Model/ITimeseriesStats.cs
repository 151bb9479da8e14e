namespace Sydenor.Backend.Activity.Model
{
    public interface ITimeseriesStats
    {
        double Avg { get; }
    }
}
