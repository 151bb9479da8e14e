/*
 * Shows a panel with a single skip button for the current workout segment. The panel starts hidden
 * and is opened or closed from an external toggle button, and choosing skip closes it before
 * calling SkipInterval.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutAdjustment
{
    public class WorkoutSegmentSkipWidget : UIToolkit.Common.Elements.Utils.UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly Button skip;
        private readonly Button widgetToggleButton;
        
        public WorkoutSegmentSkipWidget(VisualElement root, Button toggleButton) : base(root)
        {
            widgetToggleButton = toggleButton;

            skip = root.AssertQ<Button>("Skip");
            
            skip.Clicked(Skip, "skip-segment");
            
            Root.SetDisplay(false);
        }
        
        public Action SkipInterval { get; set; }

        public void ToggleVisibility(bool? state = null)
        {
            // With no state given the panel flips. Focus moves to the skip button when it opens
            // and back to the toggle button when it closes.
            var next = state ?? !Root.GetDisplay();

            SetDisplay(next);
            
            ParentScreen.Focus(next ? skip : widgetToggleButton);
            // Analytics fire only for flips, not for forced states such as the close inside Skip.
            if (state == null) (ParentScreen.AnalyticName + "/skip-segment-panel").Fire(next ? "open" : "close");
        }

        private void Skip()
        {
            ToggleVisibility(false);
            SkipInterval?.Invoke();
        }
    }
}
