namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewMobile : NearbyRidersViewBase
    {
        protected override int DefaultItemDisplayLimit => 4;

        /// <summary>
        /// The scale is matched against the next step at or above it, as on desktop. Any value
        /// between steps uses the limit of the higher step. Above 1.1 the limit is 2 rows.
        /// </summary>
        public override int GetItemDisplayLimit(float globalScale)
        {
            switch (globalScale)
            {
                case float s when s <= 1.0f:
                    return DefaultItemDisplayLimit;
                case float s when s <= 1.1f:
                    return DefaultItemDisplayLimit - 1;
                default:
                    return DefaultItemDisplayLimit - 2;
            }
        }
    }
}
