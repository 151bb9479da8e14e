using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A rider of the tutorial ride; one of them at a time rides in front for the user to draft.
    /// </summary>
    public class TutorialRider : ArtificialRouteRider
    {
        public TutorialRider(TutorialRiderSettings settings) : base(settings)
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

        /// <summary>Rides the same world as the user: reality level and pedalling.</summary>
        public void CopyMainRiderValues(RouteRider mainRider)
        {
            RealityLevel = mainRider.RealityLevel;
            Cadence = Power > 0 ? DefaultCadence : 0;
        }
    }
}
