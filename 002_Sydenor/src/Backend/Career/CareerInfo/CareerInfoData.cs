namespace Sydenor.Backend.Career.CareerInfo
{
    /// <summary>
    /// The rider's career status as the server reports it and the local store keeps it.
    /// </summary>
    public class CareerInfoData
    {
        public string FirebaseUid { get; set; }
        public int ExperienceOverall { get; set; }
    }
}
