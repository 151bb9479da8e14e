/*
 * Widget visibility, read and written through methods, plus a WidgetDisabledMessage string.
 */
namespace Sydenor.UI.UIToolkit.Training.Customization
{
    public interface ICustomizableVisibility
    {
        public string WidgetDisabledMessage { get; }
        
        public bool GetWidgetVisibility();
        public void SetWidgetVisibility(bool value);
    }
}
