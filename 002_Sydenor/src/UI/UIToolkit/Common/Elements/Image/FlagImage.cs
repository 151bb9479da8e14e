using Sydenor.UI.Common;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Image
{
    /// <summary>
    /// A country's flag as the element's background; an unknown or empty code shows nothing.
    /// </summary>
    public class FlagImage : VisualElement
    {
        private string countryCode;

        public string CountryCode
        {
            get => countryCode;
            set
            {
                countryCode = value;
                var sprite = CountryFlagImage.CreateSprite(value);
                style.backgroundImage = sprite != null ? new StyleBackground(sprite) : new StyleBackground(StyleKeyword.Null);
            }
        }

        public new class UxmlFactory : UxmlFactory<FlagImage, UxmlTraits>
        {
        }
    }
}
