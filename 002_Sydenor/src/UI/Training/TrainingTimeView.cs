/*
 * Shows the training time as a black pill, with an optional blue gap badge docked right and an
 * optional lap indicator docked left. SetTrainingTime and the lap methods switch these parts on
 * and off and mark the layout dirty. LayoutChildren then widens the view for each visible part and
 * aligns the time background to suit.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Training.MultiLap;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training
{
  public class TrainingTimeView : UIView
  {
    private const int BackgroundWidth = 280;
    private const int BackgroundHeight = 33;

    private CurrentLapIndicatorView lapIndicatorView;
    private UIView trainingTimeBackground;
    private UILabel trainingTimeLabel;

    private UIView gapBackground;
    private UILabel gapLabel;

    /// <summary>
    /// The getter reads the badge's Active flag while the setter compares against timeGapActive.
    /// Both start false and the setter changes them together, and each change requests a relayout.
    /// </summary>
    private bool TimeGapActive { get { return gapBackground.Active; } 
      set
      {
        if (timeGapActive == value)
          return;
        timeGapActive = value;
        gapBackground.Active = value;
        NeedsLayoutChildren = true;
      }
    }

    private bool timeGapActive = false;

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(BackgroundWidth, BackgroundHeight);

      gapBackground = UIRect.Create<UIView>(transform, nameof(gapBackground));
      gapBackground.Size = new Vector2(105, 33);
      gapBackground.CornerRadius = new Vector4(0, 0, 16, 0);
      gapBackground.BackgroundColor = Colors.Blue;

      // Placeholder text until the first gap is set.
      gapLabel = LabelFactory.Create(gapBackground.transform, "+00:00", 16, FontTypeFace.Monospaced);
      gapLabel.name = nameof(gapLabel);
      gapLabel.Size = gapBackground.Size;
      gapLabel.Color = Colors.White;
      
      gapBackground.Active = false;

      lapIndicatorView = UIRect.Create<CurrentLapIndicatorView>(transform);
      lapIndicatorView.Active = false;

      trainingTimeBackground = UIRect.Create<UIView>(transform, nameof(trainingTimeBackground));
      trainingTimeBackground.Size = new Vector2(100, 33);
      trainingTimeBackground.CornerRadius = new Vector4(0, 0, 16, 16);
      trainingTimeBackground.BackgroundColor = Colors.Black;

      trainingTimeLabel = LabelFactory.Create(trainingTimeBackground.transform, "00:00:00", 16, FontTypeFace.Monospaced);
      trainingTimeLabel.name = nameof(trainingTimeLabel);
      trainingTimeLabel.Size = trainingTimeBackground.Size;
      trainingTimeLabel.Color = Colors.White;
    }

    public void SetTrainingTime(double time, double gap = double.MinValue)
    {
      trainingTimeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
      // The default double.MinValue means no gap. SetTrainingTime(125) hides the badge, while
      // SetTrainingTime(125, -3) shows it.
      TimeGapActive = gap > double.MinValue;
      if (TimeGapActive) gapLabel.Text = TimeFormatter.Format(gap, TimeFormat.Style12);
    }

    public void ShowLapIndicator(bool show)
    {
      lapIndicatorView.Active = show;
      // The indicator is trimmed after toggling, and the width in LayoutChildren depends on its
      // size.
      lapIndicatorView.TrimSize();
      NeedsLayoutChildren = true;
    }

    public void SetLapIndicator(int currentLap, int totalLaps)
    {
      ShowLapIndicator(true);
      lapIndicatorView.Set(currentLap, totalLaps);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      // Each extra part overlaps the time pill by 10. E.g. 100 + (60 - 10) + (105 - 10) = 245 with
      // both visible.
      Width = trainingTimeBackground.Width + (lapIndicatorView.Active ? lapIndicatorView.Width - 10 : 0) + (TimeGapActive ? gapBackground.Width - 10 : 0);

      trainingTimeLabel.Layout();

      if (TimeGapActive)
      {
        gapBackground.Layout(1, 0.5f, 1, 0.5f);
        gapLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 20);
      }

      if (lapIndicatorView.Active)
      {
        lapIndicatorView.Layout(0, 0.5f, 0, 0.5f);
      }

      // With both extras or neither, the time background uses the default layout. With only the
      // gap it aligns left, and with only the lap indicator it aligns right, away from the lone
      // extra.
      if (TimeGapActive == lapIndicatorView.Active)
      {
        trainingTimeBackground.Layout();
      }
      else
      {
        float alignSide = TimeGapActive ? 0 : 1;
        trainingTimeBackground.Layout(alignSide, 0.5f, alignSide, 0.5f);
      }
    }
  }
}
