namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewDesktop : NearbyRidersViewBase
    {
        protected override int DefaultItemDisplayLimit => 9;

        /// <summary>
        /// The scale is matched against the next step at or above it. Any value between steps, such as 1.25,
        /// uses the limit of the higher step. At 1.5 and above the limit is 3 rows.
        /// </summary>
        public override int GetItemDisplayLimit(float globalScale)
        {
            switch (globalScale)
            {
                case float s when s <= 1.0f:
                    return DefaultItemDisplayLimit;
                case float s when s <= 1.1f:
                    return DefaultItemDisplayLimit - 2;
                case float s when s <= 1.2f:
                    return DefaultItemDisplayLimit - 3;
                case float s when s <= 1.3f:
                    return DefaultItemDisplayLimit - 4;
                case float s when s <= 1.4f:
                    return DefaultItemDisplayLimit - 5;
                default:
                    return DefaultItemDisplayLimit - 6;
            }
        }
    }
}
