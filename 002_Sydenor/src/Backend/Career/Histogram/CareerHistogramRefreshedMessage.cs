/*
 * Carries the freshly refreshed career histogram to subscribers of the event aggregator.
 */
namespace Sydenor.Backend.Career.Histogram
{
    public class CareerHistogramRefreshedMessage
    {
        public readonly CareerHistogramData Histogram;

        public CareerHistogramRefreshedMessage(CareerHistogramData histogram)
        {
            Histogram = histogram;
        }
    }
}
