using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Tire;

namespace Sydenor.Backend.Device.Trainers
{
    /// <summary>
    /// The classic trainer the user is choosing: model, resistance level and wheel size, and the
    /// parameters of the chosen level.
    /// </summary>
    public class ClassicTrainerHelper
    {
        public string Brand { get; set; }
        public string Name { get; set; }
        public string ResistanceLevel { get; set; }
        public TireSize TireSize { get; set; }
        public ClassicTrainerParameters ClassicTrainerParameters { get; set; }
    }
}
