/*
 * Exposes a widget's root VisualElement.
 */
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Customization
{
    public interface ITrainingScreenWidget
    {
        public VisualElement Root { get; }
    }
}
