using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    /// <summary>
    /// A level-up during a ride: the flat sublevel index before and after, and the main level now held.
    /// </summary>
    public class CareerLevelChange
    {
        public int PreviousLevelIndex { get; set; }
        public int NewLevelIndex { get; set; }
        public CareerMainLevelData CurrentMainLevel { get; set; }
    }
}
