using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A companion that keeps near the user; its controller sets its power from the user's.
    /// </summary>
    public class GhostRider : ArtificialRouteRider
    {
        public GhostRider(GhostRiderSettings settings) : base(settings)
        {
            Username = settings.UserName;
            Gender = settings.Gender;
            UserColor = settings.UserColor;
            Ftp = settings.Ftp;
            AvatarUrl = settings.AvatarUrl;
            DefaultCadence = settings.DefaultCadence;
        }

        public double DefaultCadence { get; }
        public bool IsTutorialDraftingRider { get; set; }
        public override string NameShort => Username;
        public override string NameLong => Username;
    }
}
