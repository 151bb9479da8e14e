/*
 * Marker types with no members, compared by typeof in Scaler.GetScalingFor to choose a screen's
 * scaling family.
 */
namespace Sydenor.UI.Common.ScreenSystem
{
    public abstract class Scaling { }
    public class DashboardScaling : Scaling { }
    public class TrainingScaling : Scaling { }
    public class UpdateScreenScaling : Scaling { }
    public class LoginScreenScaling : Scaling { }
    public class LegacyScaling : Scaling { }
}
