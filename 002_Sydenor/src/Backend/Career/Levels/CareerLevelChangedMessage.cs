namespace Sydenor.Backend.Career.Levels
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
