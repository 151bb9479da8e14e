/*
 * Adds edit and reset callbacks to the update callback it inherits.
 */
namespace Sydenor.UI.UIToolkit.Training.Customization
{
    public interface ICustomizableEditation : ICustomizableAffected
    {
        void OnCustomizeEdit();
        void OnCustomizeReset();
    }
}
