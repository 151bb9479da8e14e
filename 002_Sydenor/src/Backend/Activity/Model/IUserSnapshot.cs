using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// The user's profile values as they were when the activity was recorded.
    /// </summary>
    public interface IUserSnapshot
    {
        string FirebaseUid { get; }
        double WeightInKg { get; }
        double Ftp { get; }
        FtpSource FtpSource { get; }
        double? MaxHeartRate { get; }
        int? Age { get; }
        UserGender Gender { get; }
        double Height { get; }
        IUserZoneItemsContainer PowerZones { get; }
        IUserZoneItemsContainer HearRateZones { get; }
    }
}
