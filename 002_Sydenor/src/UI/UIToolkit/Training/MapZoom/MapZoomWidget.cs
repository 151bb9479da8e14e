/*
 * Wraps a UXML subtree holding two zoom buttons and forwards their clicks to actions supplied
 * later through SetActions.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.MapZoom {
    public class MapZoomWidget : UitkTemplateScript, ITrainingScreenWidget {
        private readonly Button zoomIn;
        private readonly Button zoomOut;

        public MapZoomWidget(VisualElement root) : base(root) {
            zoomIn = root.AssertQ<Button>("ZoomInButton");
            zoomOut = root.AssertQ<Button>("ZoomOutButton");
        }

        public void SetActions(Action zoomInAction, Action zoomOutAction) {
            // Each lambda calls its action with ?. so a null action makes that click do nothing.
            zoomIn.Clicked(() => zoomInAction?.Invoke());
            zoomOut.Clicked(() => zoomOutAction?.Invoke());
        }
    }
}
