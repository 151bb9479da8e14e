/*
 * Shows one of three info panels for an FTP test (start, violation or cooldown), driven by a
 * controller. Init subscribes UpdateView to the controller's update event and hands the widget's
 * own SetDisplay over as the controller's visibility callback. Each update shows one panel, hides
 * the other two and makes the widget visible. The widget starts hidden, and the start panel hides
 * the widget again after five seconds if nothing has replaced it.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils.Formatters;
using System;
using Sydenor.UI.Workout.Training.FtpTest;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FtpTest
{
    public class FtpTestWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly VisualElement startView;
        private readonly VisualElement violationView;
        private readonly VisualElement cooldownView;

        private readonly Label cooldownResultsLabel;
        private readonly Label violationValueLabel;

        private IWorkoutFtpTestController controller;

        public FtpTestWidget(VisualElement root) : base(root)
        {
            startView = root.AssertQ("StartView");
            violationView = root.AssertQ("ViolationView");
            cooldownView = root.AssertQ("CooldownView");

            cooldownResultsLabel = cooldownView.AssertQ("Info").AssertQ<Label>("Label");
            violationValueLabel = violationView.AssertQ("Alert").AssertQ<Label>("Value");

            // Hidden until the controller sends a view update or calls the visibility callback.
            SetDisplay(false);
        }

        public void Init(IWorkoutFtpTestController ftpTestController)
        {
            controller = ftpTestController;
            // With a null controller the field is cleared and nothing is subscribed, so the widget
            // stays hidden.
            if (ftpTestController == null) return;

            controller.TestInfoViewUpdateAction += UpdateView;
            // Assignment rather than +=, so this replaces any visibility handler the controller
            // already held.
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
                    // A view type outside the three known ones throws instead of leaving the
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

            // The check runs when the timer fires, 5000 ms later. If a violation or cooldown panel
            // has replaced the start panel by then, the widget stays visible.
            Root.schedule.Execute(() =>
            {
                if (startView.GetDisplay()) SetDisplay(false);
            }).StartingIn(5000);
        }

        private void ShowViolationView(double remainingTime)
        {
            // Value holds the remaining time, which is formatted with a time style and given an "
            // S" suffix.
            violationValueLabel.text = remainingTime.Format(TimeFormat.Style13) + " S";
            violationView.SetDisplay(true);

            startView.SetDisplay(false);
            cooldownView.SetDisplay(false);

            SetDisplay(true);
        }

        private void ShowCooldownView(double resultFtp)
        {
            // The cast truncates the result, so 251.9 is shown as "251 W".
            cooldownResultsLabel.text = $"{I18n.Get("WorkoutFtpTestInfoTextTestCooldown")} {(int)resultFtp} W";

            cooldownView.SetDisplay(true);

            startView.SetDisplay(false);
            violationView.SetDisplay(false);

            SetDisplay(true);
        }
    }
}
