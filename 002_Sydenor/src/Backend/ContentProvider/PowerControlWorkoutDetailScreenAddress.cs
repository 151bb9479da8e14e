namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Screen providing user access to the powercontrol workout details
    /// </summary>
    public class PowerControlWorkoutDetailScreenAddress : BaseScreenAddress
    {
        /// <summary>
        /// Takes no workout id, so the address carries no parameter that could tell two workouts
        /// apart.
        /// </summary>
        public PowerControlWorkoutDetailScreenAddress() : base(ScreenType.PowerControlWorkoutDetailScreen, AddressParameters.Empty)
        {
        }
    }
}
