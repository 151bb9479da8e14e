namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewDesktop : NearbyRidersViewBase
    {
        protected override int DefaultItemDisplayLimit => 9;

        /// <summary>
        /// The scale is matched exactly against float literals. Any other value, such as 1.25,
        /// falls back to the default of 9 rows. At 1.5 the limit is 3 rows.
        /// </summary>
        public override int GetItemDisplayLimit(float globalScale)
        {
            switch (globalScale)
            {
                case 1.0f:
                    return DefaultItemDisplayLimit;
                case 1.1f:
                    return DefaultItemDisplayLimit - 2;
                case 1.2f:
                    return DefaultItemDisplayLimit - 3;
                case 1.3f:
                    return DefaultItemDisplayLimit - 4;
                case 1.4f:
                    return DefaultItemDisplayLimit - 5;
                case 1.5f:
                    return DefaultItemDisplayLimit - 6;
                default:
                    return DefaultItemDisplayLimit;
            }
        }
    }
}
