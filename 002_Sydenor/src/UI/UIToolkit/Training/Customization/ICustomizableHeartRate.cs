/*
 * Heart rate visibility, read and written through methods rather than a property.
 */
namespace Sydenor.UI.UIToolkit.Training.Customization
{
    public interface ICustomizableHeartRate
    {
        public bool GetVisibility();
        public void SetVisibility(bool value);
    }
}
