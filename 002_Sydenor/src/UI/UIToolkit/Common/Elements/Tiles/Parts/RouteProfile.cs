/*
 * Custom UXML element that draws a route profile into a generated texture and shows it as its own
 * background. SetData builds the texture from the geometry and ascended meters, colored around the
 * progress value, and replaces any texture it made before.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Route.Tiles.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts
{
    [UxmlElement("TileRouteProfile")]
    public partial class RouteProfile : VisualElement
    {
        /// <summary>
        /// Exposed as a UXML attribute, with a default of 4.
        /// </summary>
        [UxmlAttribute]
        public float Thickness { get; set; } = 4;

        private Texture2D _texture;
        
        public void SetData(IReadOnlyList<RouteGeometryPointData> geometry, float ascendedMeters, float progress = 0)
        {
            // Null or empty geometry returns early and keeps whatever background was already set.
            if (geometry == null || geometry.Count == 0)
                return;
            
            const int isCol = 0;
            const int isTile = 0;

            // With both constants at zero, the texture is 408 wide and 48 high.
            var width = isTile == 0 ? 408 : 840;
            var height = isCol == 0 ? 48 : 56;
            
            var provider = new TileRouteProfileGenerator.DefaultColorProvider(
                Colors.Design3.NonContextual.JonquilYellow.Default, 
                Colors.Design3.NonContextual.ElectricIndigo.Default, progress);
            
            // Destroying the previous texture first means repeated SetData calls do not leave old
            // textures allocated.
            if (_texture != null)
                UnityEngine.Object.Destroy(_texture);
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, true);
            _texture = texture;
            // Ascended meters are truncated to an int, so 123.9 becomes 123.
            TileRouteProfileGenerator.CreateProfileTexture(texture, 4, geometry, (int) ascendedMeters, provider);
            
            style.backgroundImage = new StyleBackground(texture);
        }
    }
}
