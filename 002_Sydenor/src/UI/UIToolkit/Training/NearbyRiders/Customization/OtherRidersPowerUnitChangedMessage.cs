/*
 * Immutable message that carries the power unit chosen for other riders; the unit is set once in
 * the constructor.
 */
using Sydenor.Backend.Training.Customization;

namespace Sydenor.UI.UIToolkit.Training.NearbyRiders.Customization
{
    public class OtherRidersPowerUnitChangedMessage
    {
        public OtherRidersPowerUnit Unit { get; }

        public OtherRidersPowerUnitChangedMessage(OtherRidersPowerUnit unit)
        {
            Unit = unit;
        }
    }
}
