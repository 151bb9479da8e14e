/*
 * Advanced tile with no background image, relying on the base background color instead; SetMock
 * sets a fixed title and asks for a layout pass.
 */
using TMPro;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.UIToolkit;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using Sydenor.Backend.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.UI.Common.Tiles
{
    public class BlogTileView : AdvancedTileView
    {
        protected override bool ShowBackground => false;
        
        public void SetMock()
        {
            SetTitle("Mock Article");
            NeedsLayoutChildren = true;
        }
    }
}
