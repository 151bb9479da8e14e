/*
 * Timeline row for a sublevel, adding the days taken to complete it and the date it was gained,
 * each as a value-over-title pair in columns counted from the right. The setters fill both labels
 * of a pair. UpdateState shows the pairs only for completed levels and colors the values by state,
 * and the layout anchors each column at a fixed distance from the right edge.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using System;
using UnityEngine;
using LT = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
  public class CareerTimelineSublevelView : BaseCareerTimelineLevelView
  {
    private const float ReferenceWidth = 1420f;

    private UILabel daysToCompleteValueLabel;
    private UILabel daysToCompleteTitleLabel;
    private UILabel gainedDateValueLabel;
    private UILabel gainedDateTitleLabel;

    protected override void Initialize()
    {
      base.Initialize();

      Width = ReferenceWidth;

      daysToCompleteValueLabel = CreateValueLabel();
      daysToCompleteValueLabel.name = "daysToCompleteValueLabel";
      daysToCompleteValueLabel.Color = Colors.Workouts.White80;

      daysToCompleteTitleLabel = CreateTitleLabel();
      daysToCompleteTitleLabel.name = "daysToCompleteTitleLabel";

      gainedDateValueLabel = CreateValueLabel();
      gainedDateValueLabel.name = "gainedDateValueLabel";
      gainedDateValueLabel.Color = Colors.Workouts.White80;

      gainedDateTitleLabel = CreateTitleLabel();
      gainedDateTitleLabel.name = "gainedDateTitleLabel";

      // Placed last so the override finds every label already created.
      UpdateState();
    }

    public void SetDaysToComplete(int days)
    {
      // Fewer than one day, including zero or negative counts, shows as "< 1".
      var valueStr = days < 1 ? "< 1" : days.ToString();
      daysToCompleteValueLabel.Text = valueStr;

      // Title texts are set here rather than in Initialize, so a title stays empty until its
      // setter runs.
      daysToCompleteTitleLabel.Text = LT.Other.Get("careerDaysToComplete").ToUpper();

      NeedsLayoutChildren = true;
    }

    public void SetGainedDate(DateTime dateUtc)
    {
      gainedDateValueLabel.Text = FormatDate(dateUtc);

      gainedDateTitleLabel.Text = LT.Other.Get("careerGained").ToUpper();

      NeedsLayoutChildren = true;
    }

    protected override void UpdateState()
    {
      base.UpdateState();

      daysToCompleteValueLabel.Hidden = !isCompleted;
      daysToCompleteTitleLabel.Hidden = !isCompleted;
      gainedDateValueLabel.Hidden = !isCompleted;
      gainedDateTitleLabel.Hidden = !isCompleted;

      // A completed current level uses Jonquil, other completed levels 80% white, and levels that
      // are not completed 40% white; these colors replace the ones set in Initialize.
      if (isCompleted)
      {
        if (isCurrent)
        {
          daysToCompleteValueLabel.Color = Colors.Workouts.Jonquil;
          gainedDateValueLabel.Color = Colors.Workouts.Jonquil;
        } else
        {
          daysToCompleteValueLabel.Color = Colors.Workouts.White80;
          gainedDateValueLabel.Color = Colors.Workouts.White80;
        }
      } else
      {
        daysToCompleteValueLabel.Color = Colors.Workouts.White40;
        gainedDateValueLabel.Color = Colors.Workouts.White40;
      }
    }

    protected override Color GetSeparatorColor()
    {
      return Colors.Workouts.White8;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // Columns are right-aligned at Width − 48, Width − 240 and Width − 520, which are 1372, 1180
      // and 900 at the 1420 reference width. Values center at 0.375 of the height and titles at
      // 0.625, which is 45 and 75 for a 120-high row.
      var rightSpacing = Width - 48f;

      gainedDateValueLabel.TrimSize();
      gainedDateValueLabel.Right = rightSpacing;
      gainedDateValueLabel.CenterY = Height * 0.375f;

      gainedDateTitleLabel.TrimSize();
      gainedDateTitleLabel.Right = rightSpacing;
      gainedDateTitleLabel.CenterY = Height * 0.625f;

      rightSpacing = Width - 240f;

      daysToCompleteValueLabel.TrimSize();
      daysToCompleteValueLabel.Right = rightSpacing;
      daysToCompleteValueLabel.CenterY = gainedDateValueLabel.CenterY;

      daysToCompleteTitleLabel.TrimSize();
      daysToCompleteTitleLabel.Right = rightSpacing;
      daysToCompleteTitleLabel.CenterY = gainedDateTitleLabel.CenterY;

      rightSpacing = Width - 520f;

      experienceView.TrimSize();
      experienceView.Right = rightSpacing;
      experienceView.CenterY = Height / 2;
    }

    private UILabel CreateTitleLabel()
    {
      var label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text18Bold, Colors.Workouts.White40);
      label.HorizontalOverflow = HorizontalWrapMode.Wrap;
      label.VerticalOverflow = VerticalWrapMode.Truncate;
      label.Alignment = TextAnchor.MiddleRight;
      return label;
    }
  }
}
