/*
 * Personal records are read asynchronously, while AnalyzeActivityForRecords runs synchronously on
 * one activity and one rider and may return null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.PersonalRecords
{
    public interface IPersonalRecordsManager
    {
        Task<List<PersonalRecordItem>?> GetPersonalRecordsAsync();
        List<PersonalRecordItem>? AnalyzeActivityForRecords(ITrainingActivity data, IRealRider realRider);
    }
}
