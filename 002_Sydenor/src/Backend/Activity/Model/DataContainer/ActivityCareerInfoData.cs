/*
 * Holds an experience total, a career FTP value and an experience checksum under fixed JSON names,
 * each starting at zero.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    public class ActivityCareerInfoData
    {
        [JsonPropertyName("experience")] public int Experience = 0;
        [JsonPropertyName("careerFtp")] public double CareerFtp = 0;
        [JsonPropertyName("experienceChecksum")] public uint ExperienceChecksum = 0;
    }
}
