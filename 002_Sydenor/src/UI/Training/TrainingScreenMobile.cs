/*
 * Mobile variant of the training screen. It supplies mobile sub-views, hides every chart while
 * statistics are displayed and limits nearby riders by UI scale. LayoutChildren turns the top
 * buttons into 66-unit circles and places the change-view button directly left of pause. It also
 * sizes the notification to fit between the current-values view and its mirror image about the
 * screen centre.
 */
using Sydenor.UI.Training.Kudos;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.Statistics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training
{
  public class TrainingScreenMobile : TrainingScreenBase
  {
    /// <summary>
    /// The desktop kudos view is used when the caller does not ask for the mobile one.
    /// </summary>
    protected override KudosViewBase CreateKudosView(bool needMobileView)
    {
      if (!needMobileView)
        return UIRect.Create<KudosViewDesktop>(transform);
      return UIRect.Create<KudosViewMobile>(transform);
    }

    protected override NearbyRidersViewBase CreateNearbyRidersView() => UIRect.Create<NearbyRidersViewMobile>(transform);

    protected override StatisticsViewBase CreateStatisticsView() => UIRect.Create<StatisticsViewMobile>(transform);

    protected override RidersList.RidersViewBase CreateRidersView() => UIRect.Create<RidersList.RidersViewMobile>(transform);

    protected override MagnetViewBase CreateMagnetView() => UIRect.Create<SimpleMagnetView>(transform);

    protected override Instructions.InstructionsViewBase CreateInstructionslView() => UIRect.Create<Instructions.InstructionsViewMobile>(transform);

    protected override void UpdateViewsVisibility()
    {
      if (!Controller.StatisticsController.StatisticsDisplayed)
      {
        Controller.AltitudeChartController.SetVisibility(true);
        Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
        // Nearby riders show only below a UI scale of 1.4, so at 1.5 the list stays hidden even
        // when enabled.
        Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList && Controller.UIScale < 1.4f);
      }
      else
      {
        Controller.AltitudeChartController.SetVisibility(false);
        Controller.DetailAltitudeChartController.SetVisibility(false);
        Controller.NearbyRidersController.SetVisibility(false);
        // Statistics switch to compact size above a UI scale of 1.2.
        Controller.StatisticsController.SetSize(Controller.UIScale > 1.2f);
      }
      base.UpdateViewsVisibility();
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      menuButton.Size = new Vector2(66, 66);
      // A corner radius of half the width turns the 66-unit square into a circle with radius 33.
      menuButton.SetCornerRadius(menuButton.Width / 2);
      menuButton.Image.Size = new Vector2(30, 30);
      
      pauseButton.Size = new Vector2(66, 66);
      pauseButton.SetCornerRadius(pauseButton.Width / 2);
      pauseButton.Image.Size = new Vector2(24, 27);

      videoModeRearButton.Size = new Vector2(66, 66);
      videoModeRearButton.SetCornerRadius(videoModeRearButton.Width / 2);
      videoModeRearButton.Image.Size = videoModeRearButton.Image.NativeSize * 0.27f;

      videoModeFrontButton.Size = new Vector2(66, 66);
      videoModeFrontButton.SetCornerRadius(videoModeFrontButton.Width / 2);
      videoModeFrontButton.Image.Size = videoModeFrontButton.Image.NativeSize * 0.27f;

      videoModePanoButton.Size = new Vector2(66, 66);
      videoModePanoButton.SetCornerRadius(videoModePanoButton.Width / 2);
      videoModePanoButton.Image.Size = videoModePanoButton.Image.NativeSize * 0.27f;

      changeViewModeButton.Size = new Vector2(66, 66);
      changeViewModeButton.SetCornerRadius(float.MaxValue);
      changeViewModeButton.Image.Size = changeViewModeButton.Image.NativeSize * 0.4f;
      
      ReverseTrialIndicatorView.SetPrefferedSize();
      ReverseTrialIndicatorView.Right = Width - 120;
      ReverseTrialIndicatorView.CenterY = experienceView.CenterY;

      // Placed relative to pause, since this layout sets up no lap button.
      LayoutChangeViewButton(pauseButton.Left - 10);
      LayoutVideoModeButtons(changeViewModeButton);
    }

    protected override void LayoutNotificationView()
    {
      if (notificationView.ContentView == null) return;

      // The notice area is twice the gap between the current-values view and the screen centre,
      // less 10, so a centred notice clears that view. E.g. width 1280 and right edge 300 give
      // (640 - 300 - 10) * 2 = 660, and the next line caps it at 640.
      float noticeAreaWidth = (Width / 2 - currentValuesView.Right - 10) * 2;
      notificationView.ContentView.MaxWidth = Mathf.Min(noticeAreaWidth, 640);
      notificationView.CenterX = Width / 2;
      notificationView.Top = TrainingTimeView.Bottom + 17;
    }

    public override void UpdateChangeViewButtonIcon(TrainingViewMode viewMode)
    {
      base.UpdateChangeViewButtonIcon(viewMode);
      // After the base sets the new icon, the image is scaled back to 0.4 of native size and
      // recentred to match LayoutChildren.
      changeViewModeButton.Image.Size = changeViewModeButton.Image.NativeSize * 0.4f;
      changeViewModeButton.Image.Center = changeViewModeButton.Size * 0.5f;
    }
  }
}
