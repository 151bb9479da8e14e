namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Screen providing user access to the slopecontrol workout details
    /// </summary>
    public class SlopeControlWorkoutDetailScreenAddress : BaseScreenAddress
    {
        /// <summary>
        /// Like the power control address, it has no parameters to distinguish one workout from
        /// another.
        /// </summary>
        public SlopeControlWorkoutDetailScreenAddress() : base(ScreenType.SlopeControlWorkoutDetailScreen,
                                                          AddressParameters.Empty)
        {
        }
    }
}
