/*
 * Carries refreshed career info in one field that only the constructor sets.
 */
namespace Sydenor.Backend.Career.CareerInfo
{
    public class CareerInfoRefreshedMessage
    {
        public readonly CareerInfoData careerInfo;

        public CareerInfoRefreshedMessage(CareerInfoData careerInfo)
        {
            this.careerInfo = careerInfo;
        }
    }
}
