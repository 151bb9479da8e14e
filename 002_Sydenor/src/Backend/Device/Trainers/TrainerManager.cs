using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Device.ClassicTrainers;

namespace Sydenor.Backend.Device.Trainers
{
    /// <summary>
    /// The parameters of the known classic trainers, one entry per resistance level. The code names
    /// no source the list is synchronized from, so it holds none until one is given.
    /// </summary>
    public class TrainerManager
    {
        private readonly List<ClassicTrainerParameters> classicTrainers = new List<ClassicTrainerParameters>();

        public Task<IReadOnlyList<ClassicTrainerParameters>> GetClassicTrainersParametersAsync() =>
            Task.FromResult<IReadOnlyList<ClassicTrainerParameters>>(classicTrainers.AsReadOnly());
    }
}
