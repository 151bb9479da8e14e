namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewMobile : NearbyRidersViewBase
    {
        protected override int DefaultItemDisplayLimit => 4;

        /// <summary>
        /// Matching is exact, as on desktop. Unlisted scales, including 1.4 and above, fall back to
        /// 4 rows. At 1.2 and 1.3 the limit is 2 rows.
        /// </summary>
        public override int GetItemDisplayLimit(float globalScale)
        {
            switch (globalScale)
            {
                case 1.0f:
                    return DefaultItemDisplayLimit;
                case 1.1f:
                    return DefaultItemDisplayLimit - 1;
                case 1.2f:
                case 1.3f:
                    return DefaultItemDisplayLimit - 2;
                default:
                    return DefaultItemDisplayLimit;
            }
        }
    }
}
