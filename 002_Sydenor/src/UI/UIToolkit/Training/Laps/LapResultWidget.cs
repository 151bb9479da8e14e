/*
 * Shows a lap summary panel when the splits controller reports a passed lap-finish split, then
 * hides it again five seconds later. The panel starts hidden. Init subscribes ShowResultView to
 * the controller's event, and a null controller leaves the panel hidden for good. Each event fills
 * in the lap name and moving time, and shows the best-lap box only when a best lap is supplied.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Training;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Laps
{
    public class LapResultWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly Label lapTitle;
        
        private readonly Label finalTime;
        
        private readonly Label bestTime;
        
        private readonly VisualElement bestLapBox;
        
        private SplitsController splitsController;

        public LapResultWidget([NotNull] VisualElement root) : base(root)
        {
            lapTitle = root.AssertQ("Lap").AssertQ<Label>("Title");
            finalTime = root.AssertQ("FinalTime").AssertQ<Label>("Value");
            bestLapBox = root.AssertQ("BestLap");
            bestTime = bestLapBox.AssertQ<Label>("Value");
            // The panel stays hidden until the first qualifying lap-finish event.
            Root.SetDisplay(false);
        }

        public void Init(SplitsController controller)
        {
            splitsController = controller;
            if (splitsController == null)
            {
                return;
            }
            splitsController.OnLapFinishSplitPassedAction += ShowResultView;
        }

        private void ShowResultView(Lap lap, Lap bestLap, int index, bool wholeLapRidden)
        {
            // A missing lap, or a lap not ridden in full, hides the panel instead of showing
            // partial results.
            if (lap is null || wholeLapRidden is false)
            {
                SetDisplay(false);
                return;
            }

            lapTitle.text = lap.Name;
            finalTime.text = TimeFormatter.Format(lap.MovingTime, TimeFormat.Style16);
            // With no best lap to compare against, its box is hidden while the rest of the panel
            // still shows.
            if (bestLap is null)
            {
                bestLapBox.SetDisplay(false);
            }
            else
            {
                bestTime.text = TimeFormatter.Format(bestLap.MovingTime, TimeFormat.Style16);
                bestLapBox.SetDisplay(true);
            }
            
            SetDisplay(true);
            // Each shown result schedules its own hide on the root's scheduler, 5000 ms after
            // showing.
            Root.schedule.Execute(() => { SetDisplay(false); }).StartingIn(5000);
        }
    }
}
