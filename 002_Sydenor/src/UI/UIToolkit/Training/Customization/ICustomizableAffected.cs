/*
 * A single callback for customization updates.
 */
namespace Sydenor.UI.UIToolkit.Training.Customization
{
    public interface ICustomizableAffected
    {
        void OnCustomizeUpdate();
    }
}
