/*
 * Shows one of three FTP test panels (start, violation or cooldown), driven by callbacks from an
 * IWorkoutFtpTestController. `Init` subscribes `UpdateView` to the controller's update action and
 * hands it `SetDisplay` as its visibility callback. Through these, the controller both picks panel
 * content and can show or hide the whole widget. Each `Show` method makes its own panel the only
 * visible one and shows the root. The start panel also hides the widget again after five seconds.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.Workout.Training.FtpTest;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.LiveSegment
{
    public class FtpTestWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly VisualElement startView;
        private readonly VisualElement violationView;
        private readonly VisualElement cooldownView;
        private readonly Label cooldownResultsLabel;
        private readonly Label violationValueLabel;

        /// <summary>
        /// Set by `Init`. When it is null no callbacks are wired, so the widget stays hidden as the
        /// constructor left it.
        /// </summary>
        private IWorkoutFtpTestController controller;

        public FtpTestWidget(VisualElement root) : base(root)
        {
            startView = root.AssertQ("StartView");
            violationView = root.AssertQ("ViolationView");
            cooldownView = root.AssertQ("CooldownView");

            cooldownResultsLabel = cooldownView.AssertQ("Info").AssertQ<Label>("Label");
            violationValueLabel = violationView.AssertQ("Alert").AssertQ<Label>("Value");
            
            SetDisplay(false);
        }

        public void Init(IWorkoutFtpTestController ftpTestController)
        {
            controller = ftpTestController;
            if(ftpTestController == null)
                return;
            
            controller.TestInfoViewUpdateAction += UpdateView;
            // Plain assignment replaces any visibility callback the controller held before, unlike
            // the `+=` subscription above.
            controller.TestInfoVisibilityAction = SetDisplay;
        }

        private void UpdateView(FtpTestInfoViewContent content)
        {
            switch (content.Type)
            {
                case FtpTestInfoViewType.Start:
                    ShowStartView();
                    break;
                case FtpTestInfoViewType.Violation:
                    ShowViolationView(content.Value);
                    break;
                case FtpTestInfoViewType.Cooldown:
                    ShowCooldownView(content.Value);
                    break;
                default:
                    // A type outside the three handled values throws rather than leaving the
                    // panels unchanged.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private void ShowStartView()
        {
            startView.SetDisplay(true);
            violationView.SetDisplay(false);
            cooldownView.SetDisplay(false);
            SetDisplay(true);
            
            // After 5000 ms the widget hides only if the start panel is still the one displayed.
            // If a violation or cooldown panel replaced it in the meantime, that panel stays on
            // screen.
            Root.schedule.Execute(() =>
                {
                    if (startView.GetDisplay())
                    {
                        SetDisplay(false);
                    }
                })
                .StartingIn(5000);
        }
        
        private void ShowViolationView(double remainingTime)
        {
            // Here `Value` carries the remaining time, formatted with Style13 and an " S" suffix.
            violationValueLabel.text = TimeFormatter.Format(remainingTime, TimeFormat.Style13) + " S";
            
            violationView.SetDisplay(true);
            startView.SetDisplay(false);
            cooldownView.SetDisplay(false);
            SetDisplay(true);
        }
        
        private void ShowCooldownView(double resultFtp)
        {
            // Here `Value` carries the FTP result, truncated to whole watts, e.g. 251.8 shows as
            // "251 W".
            cooldownResultsLabel.text = $"{I18n.Get("WorkoutFtpTestInfoTextTestCooldown")} {(int)resultFtp} W";
            
            cooldownView.SetDisplay(true);
            startView.SetDisplay(false);
            violationView.SetDisplay(false);
            SetDisplay(true);
        }
    }
}
