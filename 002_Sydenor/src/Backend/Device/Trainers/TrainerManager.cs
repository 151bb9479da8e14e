using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sydenor.Backend.Device.ClassicTrainers;
using UnityEngine;

namespace Sydenor.Backend.Device.Trainers
{
    /// <summary>
    /// The parameters of the known classic trainers, one entry per resistance level. The code names
    /// no source the list is synchronized from, so it is the list shipped with the app: the resource
    /// ClassicTrainers/classic_trainers, a JSON list in the stored form of a chosen trainer.
    /// </summary>
    public class TrainerManager
    {
        private const string ClassicTrainersResource = "ClassicTrainers/classic_trainers";

        private List<ClassicTrainerParameters> classicTrainers;

        public Task<IReadOnlyList<ClassicTrainerParameters>> GetClassicTrainersParametersAsync()
        {
            classicTrainers ??= JsonConvert.DeserializeObject<List<ClassicTrainerData>>(Resources.Load<TextAsset>(ClassicTrainersResource).text)
                .Select(ClassicTrainerParametersConvertor.ToTrainerParameters).ToList();
            return Task.FromResult<IReadOnlyList<ClassicTrainerParameters>>(classicTrainers.AsReadOnly());
        }
    }
}
