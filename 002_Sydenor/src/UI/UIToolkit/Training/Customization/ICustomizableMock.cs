/*
 * A single MockInit call that takes a RideScreenVariant.
 */
using Sydenor.Backend.Training.Customization;

namespace Sydenor.UI.UIToolkit.Training.Customization
{
    public interface ICustomizableMock
    {
        void MockInit(RideScreenVariant variant);
    }
}
