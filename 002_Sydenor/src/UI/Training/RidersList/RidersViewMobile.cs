/*
 * Mobile panel heights for each UI scale, from 453 at scale 1 down to 261 at 1.5. Only exact
 * matches count; any other scale gets 453.
 */
namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewMobile: RidersViewBase
    {
        public override float GetViewHeight()
        {
            switch (ScreenScale)
            {
                case 1:
                    return 453;
                case 1.1f:
                    return 396;
                case 1.2f:
                    return 356;
                case 1.3f:
                    return 316;
                case 1.4f:
                    return 283;
                case 1.5f:
                    return 261;
            }
            return 453;
        }
    }
}
