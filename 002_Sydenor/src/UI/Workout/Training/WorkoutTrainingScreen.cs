/*
 * Builds an abstract workout training screen with a chart, a route overlay, an effort marker,
 * segment progress, an attribute indicator, an altitude chart, a shifting view and workout control
 * buttons. It wires the buttons and sub-views to a WorkoutTrainingScreenController that it creates
 * itself. LayoutChildren positions everything relative to the screen size and to views from the
 * base screen. It then stacks the notification and the FTP test banner below the progress bar or
 * below the displayed instruction. Public methods redraw the chart, move the effort marker along
 * it, switch attribute hints, and create, show or hide the FTP banner on demand. Subclasses supply
 * the instructions view.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device;
using Sydenor.UI.Route.Tiles.Utils;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Instructions;
using Sydenor.UI.Workout.Activity.Chart;
using Sydenor.UI.Workout.Training.Controls;
using Sydenor.UI.Workout.Training.FtpTest;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.Utils;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Workout.Training
{
  public abstract class WorkoutTrainingScreen : BaseNewTrainingScreen<WorkoutRider>
  {
    private const int ChartWidth = 960;
    private const int ChartHeight = 112;

    protected UIView effortPoint;
    protected WorkoutControlsView workoutControlsView;

    private UIRawImage routeOverlayGraph;

    private WorkoutTrainingPlot chart;

    protected UIButton pauseButton;

    private AttributeIndicatorView attributeIndicatorView;
    private DetailAltitudeChartView detailAltitudeChart;
    private Sydenor.UI.Training.Shifting.DistanceWorkoutShiftingView shiftingView;

    private WorkoutSegmentProgressViewAnimator segmentProgressViewAnimator;

    private EffortView effortView;

    /// <summary>
    /// Holds the last state shown for each attribute, which lets ToggleAttributeIndicator skip
    /// repeats.
    /// </summary>
    private readonly Dictionary<UiSydenorAttribute, AttributeIndicatorState> attributeIndicatorStates =
      new Dictionary<UiSydenorAttribute, AttributeIndicatorState>();

    public abstract void InitInstructionsView();

    public FtpTestInfoView FtpTestInfoView { get; private set; }

    protected override BaseTrainingScreenController CreateController()
    {
      return AddComponent<WorkoutTrainingScreenController>();
    }

    /// <summary>
    /// Uses an as-cast, so it is null if the base controller is of another type.
    /// </summary>
    private WorkoutTrainingScreenController Controller
    {
      get { return controller as WorkoutTrainingScreenController; }
    }

    protected override void Initialize()
    {
      base.Initialize();

      routeOverlayGraph = UIRect.Create<UIRawImage>(transform, "routeOverlayGraph");
      routeOverlayGraph.Active = false;

      chart = UIRect.Create<WorkoutTrainingPlot>(transform);
      chart.Size = new Vector2(ChartWidth, ChartHeight);

      segmentProgressViewAnimator = UIRect.Create<WorkoutSegmentProgressViewAnimator>(transform);
      // Controller must already exist once base.Initialize returns, since it receives this
      // animator here and the button actions in CreateControlButtons.
      Controller.SegmentProgressViewAnimator = segmentProgressViewAnimator;

      attributeIndicatorView = UIRect.Create<AttributeIndicatorView>(transform, "attributeIndicatorView");
      attributeIndicatorView.Active = false;

      // Runs after base.Initialize because the pause button copies menuButton's image size.
      CreateControlButtons();

      detailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform, "detailAltitudeChart");
      detailAltitudeChart.Scale = Vector3.one * 1.40625f;

      shiftingView = UIRect.Create<Sydenor.UI.Training.Shifting.DistanceWorkoutShiftingView>(transform, "shiftingView");
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      
      PositionElements();

      // The instructions view fills the whole screen while it is active.
      if (InstructionsView != null && InstructionsView.Active)
      {
        InstructionsView.Size = Size;
      }

      if (shiftingView != null)
      {
        shiftingView.Right = timeValuesView.Right;
        shiftingView.Bottom = timeValuesView.Top - 8f;
      }

      Controller.LayoutPositionMarker();

      LayoutFtpTestInfo();
      LayoutNotificationView();
    }

    private void PositionElements()
    {
      pauseButton.Top = menuButton.Top;
      pauseButton.Right = menuButton.Left - 24f;

      // Navigation size must be set directly to be able to center buttons properly
      workoutControlsView.TrimSize();
      workoutControlsView.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 24f, 0);

      segmentProgressViewAnimator.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);

      // The effort view is pushed right by the notch offset, which is a fraction of Width, plus
      // 24.
      effortView.Layout(0f, 0.5f, 0f, 0.5f, Sydenor.UI.Common.UIUtils.GetRelativeNotchOffset() * Width + 24f, 0f, 0f, 0f);

      detailAltitudeChart.Layout(0f, 0f, 0f, 0f, 24, ChartHeight, 0, 0);
      chart.Bottom = Height;
      
      mainValuesView.TrimSize();
      mainValuesView.CenterX = Width / 2f;
      // Views are stacked upward from the screen bottom: the chart, then the main values 16 above
      // it, then the attribute indicator 32 above those.
      mainValuesView.Bottom = chart.Top - 16f;

      attributeIndicatorView.CenterX = Width * 0.5f;
      attributeIndicatorView.Bottom = mainValuesView.Top - 32f;

      // The chart keeps clear of the wider of the two side panels plus 30 on each side, capped at
      // 960. With Width 1920 and a 300-wide panel it stays 960; with Width 1280 it shrinks to 1280
      // - 2 * 330 = 620.
      float chartOffset = 30f + Mathf.Max(performanceValuesView.ActualWidth, timeValuesView.ActualWidth);

      chart.Width = Mathf.Min(ChartWidth, Width - chartOffset * 2);
      chart.CenterX = Width / 2f;

      // The overlay matches the chart width and covers the chart's lower half, aligned to its
      // bottom.
      routeOverlayGraph.Width = chart.Width;
      routeOverlayGraph.Height = chart.Height / 2f;
      routeOverlayGraph.Left = chart.Left;
      routeOverlayGraph.Bottom = chart.Bottom;
    }

    protected override void LayoutNotificationView()
    {
      notificationView.CenterX = Width / 2f;
      // The notification goes 24 below the displayed instruction when there is one, otherwise 24
      // below the segment progress bar.
      notificationView.Top = InstructionsView != null && InstructionsView.InstructionDisplayed
        ? InstructionsView.DisplayedInstructionButton + 24f
        : segmentProgressViewAnimator.Top + WorkoutSegmentProgressBarView.DefaultSize.y + 24f;
    }

    private void LayoutFtpTestInfo()
    {
      if (FtpTestInfoView == null || FtpTestInfoView.Hidden) return;

      bool isNotificationShown = notificationView != null && notificationView.ContentView != null && notificationView.IsNotificationShown;
      bool isInstructionsShown = InstructionsView != null && InstructionsView.InstructionDisplayed;

      FtpTestInfoView.CenterX = Width / 2f;
      // Placement follows a priority order: 16 below a shown notification, else 16 below a
      // displayed instruction, else 24 below the segment progress bar.
      FtpTestInfoView.Top = !isNotificationShown
        ? !isInstructionsShown
          ? segmentProgressViewAnimator.Top + WorkoutSegmentProgressBarView.DefaultSize.y + 24f
          : InstructionsView.DisplayedInstructionButton + 16f
        : notificationView.Bottom + 16f;
    }

    public Sydenor.UI.Training.Instructions.InstructionsViewBase InstructionsView { get; protected set; }

    public void ToggleAttributeIndicator(UiSydenorAttribute attribute, AttributeIndicatorState state)
    {
      AttributeIndicatorState lastState;
      // Repeating the state already recorded for an attribute does nothing.
      if (attributeIndicatorStates.TryGetValue(attribute, out lastState) && lastState == state)
      {
        return;
      }

      switch (state)
      {
        case AttributeIndicatorState.TooLow:
          attributeIndicatorView.SetIncrease(attribute);
          attributeIndicatorView.CenterX = Width * 0.5f;
          mainValuesView.HighlightAttribute(attribute, true);
          break;
        case AttributeIndicatorState.TooHigh:
          attributeIndicatorView.SetDecrease(attribute);
          attributeIndicatorView.CenterX = Width * 0.5f;
          mainValuesView.HighlightAttribute(attribute, true);
          break;
        case AttributeIndicatorState.JustFine:
          attributeIndicatorView.KeepPace(attribute);
          mainValuesView.HighlightAttribute(attribute, false);
          break;
        default:
          // An unknown state throws before it is recorded, so the stored state changes only for
          // handled cases.
          throw new ArgumentOutOfRangeException("state", state, null);
      }

      attributeIndicatorStates[attribute] = state;
    }

    public void UpdateChart(
      WorkoutDetail workoutOrig,
      WorkoutDetail workoutModif,
      WorkoutEffortPlotData effortData,
      double ftp,
      double weight)
    {
      bool isDistance = workoutOrig.DurationType == DurationContractType.Distance;

      // The first call renders the plot at the full 960 by 112 and, for distance workouts, builds
      // the route overlay once. Later calls only update the existing plot.
      if (chart.Texture == null)
      {
        chart.Generate(
          workoutOrig,
          workoutModif,
          effortData,
          ChartWidth,
          ChartHeight,
          ftp,
          weight,
          ChartBarsAlpha(isDistance),
          null);

        if (isDistance)
        {
          GenerateOverlayRouteProfile(workoutOrig, ftp, weight);
        }
      }
      else
      {
        chart.UpdatePlot(workoutOrig, workoutModif, effortData, ftp, weight, ChartBarsAlpha(isDistance));
      }
    }

    public void UpdatePositionMarker(double time, double value, float animationDuration = 0f)
    {
      // Unity's bool conversion makes this return for a missing or destroyed marker.
      if (!effortPoint) return;

      float x = chart.GetX((float)time);
      float y = chart.GetY((float)value);

      // GetY is measured up from the chart bottom, so it is flipped into top-down coordinates, and
      // half the marker size is subtracted to center the marker. A chart at (480, 968) with x 100,
      // y 40, height 112 and a 16 marker gives (572, 1032).
      Vector2 newPos = chart.Position + new Vector2(x, chart.Height - y) - effortPoint.Size / 2f;

      // A zero or negative duration snaps the marker into place and stops any running move.
      if (animationDuration <= 0f)
      {
        effortPoint.StopPositionAnimation();
        effortPoint.Position = newPos;
      }
      else
      {
        effortPoint.SetPositionAnimated(newPos, animationDuration);
      }
    }

    /// <summary>
    /// Does nothing before UpdateFtpTestInfo first creates the banner. After a show or hide
    /// completes, the screen lays out again so the banner and its neighbors move into place.
    /// </summary>
    public void ChangeFtpTestInfoVisibility(bool show, bool animated = false)
    {
      if (FtpTestInfoView == null) return;

      if (show)
      {
        FtpTestInfoView.Show(animated, () => { NeedsLayoutChildren = true; });
      }
      else
      {
        FtpTestInfoView.Hide(animated, () => { NeedsLayoutChildren = true; });
      }
    }

    public Sydenor.UI.Training.AltitudeChart.DetailAltitudeChartController DetailChartController =>
      detailAltitudeChart.Controller as DetailAltitudeChartController;

    public void UpdateFtpTestInfo(FtpTestInfoViewContent viewContent)
    {
      // The banner is created on first use, reset to hidden, faded in, and placed first among its
      // siblings.
      if (FtpTestInfoView == null)
      {
        FtpTestInfoView = UIRect.Create<FtpTestInfoView>(transform, "FtpTestInfoView");

        FtpTestInfoView.Hide();
        FtpTestInfoView.Show(true, () => { NeedsLayoutChildren = true; });
        FtpTestInfoView.SetAsFirstSibling();
      }

      // Every update shows the banner again before applying content, so a banner hidden by
      // auto-hide reappears; UpdateInfo then decides whether a new auto-hide timer starts.
      FtpTestInfoView.Show(completed: () => { NeedsLayoutChildren = true; });
      FtpTestInfoView.UpdateInfo(viewContent);
    }

    /// <summary>
    /// showOnlyPause swaps the control set and the effort view for the lone pause button.
    /// skipAndPauseEnabled sets whether the skip button and both pause buttons can be pressed.
    /// </summary>
    public virtual void SetWorkoutControlButtons(bool skipAndPauseEnabled, bool showOnlyPause)
    {
      workoutControlsView.Active = !showOnlyPause;
      pauseButton.Active = showOnlyPause;
      effortView.Active = !showOnlyPause;

      workoutControlsView.SkipIntervalButton.Interactable = skipAndPauseEnabled;
      workoutControlsView.PauseTrainingButton.Interactable = skipAndPauseEnabled;
      pauseButton.Interactable = skipAndPauseEnabled;
    }

    private void CreateControlButtons()
    {
      workoutControlsView = UIRect.Create<WorkoutControlsView>(transform);
      workoutControlsView.IncreaseResistanceButton.Action = Controller.IncreaseResistance;
      workoutControlsView.DecreaseResistanceButton.Action = Controller.DecreaseResistance;
      workoutControlsView.ResetResistanceButton.Action = Controller.ResetResistance;
      workoutControlsView.SkipIntervalButton.Action = Controller.SkipInterval;
      workoutControlsView.PauseTrainingButton.Action = Controller.PauseTraining;

      pauseButton = ButtonFactory.Workouts.Create(
        transform,
        String.Empty,
        Resources.Load<Sprite>("Images/Workouts/Icons/icon-pause"),
        ButtonSize.Plain,
        ButtonFactory.Workouts.ButtonStyle.Square,
        IconPosition.Left);
      pauseButton.name = "pauseButton";

      pauseButton.Image.Color = Colors.Workouts.Black;
      pauseButton.Image.Size = menuButton.Image.Size;
      pauseButton.BackgroundColor = Colors.Workouts.White;
      pauseButton.Size = new Vector2(48f, 48f);
      // This standalone button and the controls view's pause button both call
      // Controller.PauseTraining.
      pauseButton.OnClick.AddListener(Controller.PauseTraining);

      effortView = UIRect.Create<EffortView>(transform);
      Controller.EffortViewController = effortView.Controller;

      // Creates a 16 by 16 black dot with a 3-wide white border, fully rounded, which
      // UpdatePositionMarker moves.
      effortPoint = UIRect.Create<UIView>(transform);
      effortPoint.name = "effortPoint";
      effortPoint.BackgroundColor = Colors.Workouts.Black;
      effortPoint.Size = new Vector2(16f, 16f);
      effortPoint.SetCornerRadius(float.MaxValue);
      effortPoint.BorderWidth = 3;
      effortPoint.BorderColor = Colors.Workouts.White;
    }

    public void ShowDetailChart(bool show)
    {
      detailAltitudeChart.Active = show;
      // Hiding destroys the shifting view and nulls the field. Showing again does not recreate it,
      // which is why LayoutChildren null-checks it.
      if (!show)
      {
        if (shiftingView != null)
        {
          Destroy(shiftingView.gameObject);
          shiftingView = null;
        }
      }
    }

    public virtual void SetResistanceControlButtonsEnabled(bool interactable)
    {
      workoutControlsView.ResetResistanceButton.Interactable = interactable;
      workoutControlsView.DecreaseResistanceButton.Interactable = interactable;
      workoutControlsView.IncreaseResistanceButton.Interactable = interactable;
    }

    private void GenerateOverlayRouteProfile(
      WorkoutDetail workoutOrig,
      double ftp,
      double weight)
    {
      // Generate route profile on overlay
      Texture2D overlayImage = new Texture2D(ChartWidth, (int)(ChartHeight * 0.5f), TextureFormat.RGBA32, true);
      // The overlay texture is half the chart height, so 960 by 56 with a mip chain. It is colored
      // by the workout intervals using ftp and weight.
      TileRouteProfileGenerator.WorkoutColorProvider provider = new TileRouteProfileGenerator.WorkoutColorProvider(workoutOrig.Intervals, (float)ftp, (float)weight);
      // The recommended route is dereferenced below, so distance workouts need a non-null
      // RecommendedRouteDetail.
      RouteDetail recommendedRouteDetail = workoutOrig.RecommendedRouteDetail;

      TileRouteProfileGenerator.CreateProfileTexture(overlayImage, 4, recommendedRouteDetail.Geometry, recommendedRouteDetail.RouteOverview.AscendedMeters, provider);
      // Must run after chart.Generate, since the chart's texture is read to carry its transparent
      // columns onto the overlay.
      TileRouteProfileGenerator.ImmitateTransparentColumns(overlayImage, chart.Texture as Texture2D);

      // Show chart texture
      routeOverlayGraph.Texture = overlayImage;
      routeOverlayGraph.Active = true;
    }

    /// <summary>
    /// Distance workouts, which are the ones that get the route overlay, draw chart bars at 0.6
    /// alpha; all others draw at full opacity.
    /// </summary>
    private float ChartBarsAlpha(bool isDistance)
    {
      if (!isDistance) return 1f;
      return 0.6f;
    }
  }
}
