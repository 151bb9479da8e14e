/*
 * Message carrying one CareerLevelChange to whoever listens for level changes on the aggregator.
 */
namespace Sydenor.Backend.Career.Session
{
    public class CareerLevelChangedMessage
    {
        public readonly CareerLevelChange LevelChangeInfo;

        public CareerLevelChangedMessage(CareerLevelChange levelChangeInfo)
        {
            LevelChangeInfo = levelChangeInfo;
        }
    }
}
