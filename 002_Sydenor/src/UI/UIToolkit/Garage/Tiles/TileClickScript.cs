/*
 * Makes a tile element a focusable click target that runs one stored action on navigation submit,
 * or on a pointer release that lands near its press.
 */
#nullable enable
using System;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Tiles
{
    public class TileClickScript : UitkTemplateScript
    {
        /// <summary>
        /// A pointer that moves 3 or more between down and up counts as a drag, not a click; for
        /// example, down at (10,10) and up at (12,11) are about 2.24 apart and click, while up at
        /// (14,10) is 4 apart and does not.
        /// </summary>
        private const float MinimumCursorMoveDistance = 3f;

        protected readonly VisualElement tile;
        private Vector3 pointerDownCursorPosition;

        private Action? onClick;

        /// <summary>
        /// For Navigation support
        /// </summary>
        public TileClickScript(VisualElement root) : base(root)
        {
            tile = root.AssertQ("Tile");
            // Focusable so navigation can reach the tile and send it NavigationSubmit.
            tile.focusable = true;
        }
        
        /// <summary>
        /// Each call replaces the action; registering the same handlers again has no effect, so
        /// one click invokes only the newest action once.
        /// </summary>
        public void Set(Action? onClick)
        {
            this.onClick = onClick;
            
            tile.RegisterCallback<PointerDownEvent>(PointerDown);
            tile.RegisterCallback<PointerUpEvent>(PointerUp);
            tile.RegisterCallback<NavigationSubmitEvent>(NavigationSubmit);
        }

        private void NavigationSubmit(NavigationSubmitEvent evt)
        {
            onClick?.Invoke();
        }
        
        private void PointerDown(PointerDownEvent evt)
        {
            pointerDownCursorPosition = evt.position;
        }

        private void PointerUp(PointerUpEvent evt)
        {
            if (Vector3.Distance(pointerDownCursorPosition, evt.position) < MinimumCursorMoveDistance)
            {
                onClick?.Invoke();
            }
        }
        
    }
}
