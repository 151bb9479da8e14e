/*
 * Desktop panel heights for each UI scale, from 643 at scale 1 down to 386 at 1.5. Only exact
 * matches count; any other scale gets 643.
 */
namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewDesktop: RidersViewBase
    {
        public override float GetViewHeight()
        {
            switch (ScreenScale)
            {
                case 1:
                    return 643;
                case 1.1f:
                    return 555;
                case 1.2f:
                    return 513;
                case 1.3f:
                    return 467;
                case 1.4f:
                    return 426;
                case 1.5f:
                    return 386;
            }

            return 643;
        }
    }
}
