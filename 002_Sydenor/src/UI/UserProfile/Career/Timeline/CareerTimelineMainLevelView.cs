/*
 * Timeline row for a main career level, showing the level name, experience, the date range spent
 * in the level and an unfold icon. The folding state and an extra next-level flag feed into
 * UpdateState, which decides which parts appear; unfolding hides the experience, date, icon and
 * bottom separator. The right edge of the experience view is either computed from the row's own
 * date width or taken from SetExperienceViewRight. The level name is then fitted into the space
 * left of it.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
  public class CareerTimelineMainLevelView : BaseCareerTimelineLevelView
  {
    public bool IsUnfolded { get; private set; }

    private const float ReferenceWidth = 1600f;
    private const string UnfoldIconPath = "Images/Workouts/Icons/icon-unfold";

    private UILabel levelNameLabel;
    private UILabel dateLabel;
    private UIImage unfoldIcon;
    private float experienceViewRight;
    private float minDateLabelWidth;
    private bool isNextLevel;

    protected override void Initialize()
    {
      base.Initialize();

      Width = ReferenceWidth;

      levelNameLabel = LabelFactory.Design3.Create(transform, "levelNameLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Default);
      levelNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      levelNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      levelNameLabel.Alignment = TextAnchor.MiddleLeft;

      dateLabel = CreateValueLabel();
      dateLabel.Color = Colors.Workouts.White40;
      dateLabel.name = "dateLabel";
      // Measured once, before any date is set, so later layouts reserve room for a typical date
      // range even while the label is shorter or empty.
      minDateLabelWidth = GetMinDateLabelWidth();

      unfoldIcon = UIRect.Create<UIImage>(transform);
      unfoldIcon.name = "unfoldIcon";
      unfoldIcon.Sprite = Resources.Load<Sprite>(UnfoldIconPath);
      unfoldIcon.Size = new Vector2(32, 32);

      // Runs after the labels are created because the override touches them.
      UpdateState();
    }

    public void SetUnfolded(bool unfolded)
    {
      IsUnfolded = unfolded;
      UpdateState();
    }

    public void SetState(bool completed, bool currentLevel, bool inProgress, bool nextLevel)
    {
      // Set before the base SetState, which calls UpdateState and reads this flag.
      isNextLevel = nextLevel;
      SetState(completed, currentLevel, inProgress);
    }

    public void SetLevelName(string levelName)
    {
      levelNameLabel.Text = levelName;
      NeedsLayoutChildren = true;
    }

    public void SetDate(DateTime dateStartUtc, DateTime dateEndUtc)
    {
      dateLabel.Text = FormatDateRange(dateStartUtc, dateEndUtc);
      dateLabel.TrimSize();
      NeedsLayoutChildren = true;
    }

    public float GetPreferredExperienceViewRight()
    {
      const float gap = 16;
      var dateLabelWidth = Mathf.Max(dateLabel.Width, minDateLabelWidth);
      // With the 1600 reference width, the 32 icon, the 16 gap and the 56 margin, the result is
      // 1496 minus the date width, and the date width used here is never below minDateLabelWidth.
      return Width - unfoldIcon.Width - gap - dateLabelWidth - 56f;
    }

    public void SetExperienceViewRight(float value)
    {
      // An unchanged value skips a relayout.
      if (experienceViewRight == value)
      {
        return;
      }

      experienceViewRight = value;
      NeedsLayoutChildren = true;
    }

    protected override void UpdateState()
    {
      base.UpdateState();

      // The experience view also stays visible for an incomplete level that is in progress or
      // next. The date and unfold icon appear only for completed levels that are folded.
      experienceView.Hidden = IsUnfolded || (!isCompleted && !isInProgress && !isNextLevel);
      dateLabel.Hidden = IsUnfolded || !isCompleted;
      unfoldIcon.Hidden = IsUnfolded || !isCompleted;
      bottomSeparatorView.Hidden = IsUnfolded;
      UpdateLevelNameColor();
    }

    protected override Color GetSeparatorColor()
    {
      return Colors.Workouts.White24;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      unfoldIcon.Right = Width;
      unfoldIcon.CenterY = Height / 2;

      dateLabel.Right = unfoldIcon.Left - 16;
      dateLabel.CenterY = Height / 2;

      experienceView.TrimSize();

      // Zero means no right edge was given, so the row's own preferred value is used.
      if (experienceViewRight == 0)
      {
        experienceView.Right = GetPreferredExperienceViewRight();
      }
      else
      {
        experienceView.Right = experienceViewRight;
      }

      experienceView.CenterY = Height / 2;

      const float levelLeftSpacing = 120;

      // The name may use the space from x = 120 to 16 short of the experience view. If that space
      // is negative it becomes 0, and the name collapses to zero width.
      var availableSpace = Mathf.Max(0, experienceView.Left - levelLeftSpacing - 16);
      levelNameLabel.TrimSize();
      levelNameLabel.Width = Mathf.Min(levelNameLabel.Width, availableSpace);
      levelNameLabel.Left = levelLeftSpacing;
      levelNameLabel.CenterY = Height / 2;
    }

    private void UpdateLevelNameColor()
    {
      if (isCompleted || isCurrent)
      {
        levelNameLabel.Color = Colors.Workouts.White;
      }
      else
      {
        levelNameLabel.Color = Colors.Workouts.White40;
      }
    }

    private string FormatDateRange(DateTime dateStartUtc, DateTime dateEndUtc)
    {
      return FormatDate(dateStartUtc) + " - " + FormatDate(dateEndUtc);
    }

    private float GetMinDateLabelWidth()
    {
      // Calculate the width of the date label to fit a date part,
      // so that the date label size doesn't change constantly
      // when it changes the number of characters
      var textToSave = dateLabel.Text;
      var now = DateTime.UtcNow;
      dateLabel.Text = FormatDateRange(now, now);
      var width = dateLabel.GetTrimmedSize().x;
      dateLabel.Text = textToSave;

      return width;
    }
  }
}
