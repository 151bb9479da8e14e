/*
 * Base for clickable career timeline rows: a level icon at the left, an experience view, and thin
 * separators at the top and bottom. SetState stores the completed, current and in-progress flags
 * and runs the virtual UpdateState. Subclasses extend UpdateState to show, hide and recolor their
 * own labels, place their extra children in LayoutChildren, and supply the separator color. The
 * base Initialize does not call UpdateState, so each subclass calls it at the end of its own
 * Initialize, once its labels exist.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
  public abstract class BaseCareerTimelineLevelView : UIButton
  {
    protected const float ReferenceHeight = 120f;

    protected UICachedRawImageView levelIcon;
    protected ExperienceView experienceView;
    protected UIView topSeparatorView;
    protected UIView bottomSeparatorView;

    protected bool isCompleted;
    protected bool isCurrent;
    protected bool isInProgress;

    public bool TopSeparatorHidden
    {
      get => topSeparatorView.Hidden;
      set => topSeparatorView.Hidden = value;
    }

    public bool BottomSeparatorHidden
    {
      get => bottomSeparatorView.Hidden;
      set => bottomSeparatorView.Hidden = value;
    }

    /// <summary>
    /// Adds or removes the MouseOverPointer component; setting the current value again does
    /// nothing, so no second component is added.
    /// </summary>
    public bool HasMouseOverPointer
    {
      get => GetComponent<MouseOverPointer>() != null;
      set
      {
        var pointer = GetComponent<MouseOverPointer>();

        if (value)
        {
          if (pointer == null)
          {
            this.AddComponent<MouseOverPointer>();
          }
        }
        else if (pointer != null)
        {
          UnityEngine.Object.Destroy(pointer);
        }
      }
    }

    protected override void Initialize()
    {
      base.Initialize();

      Height = ReferenceHeight;
      BackgroundColor = Colors.Clear;

      levelIcon = UIRect.Create<UICachedRawImageView>(transform);
      levelIcon.name = "levelIcon";
      levelIcon.Size = new Vector2(60, 60);
      levelIcon.Loaded = UpdateLevelIconColor;

      experienceView = UIRect.Create<ExperienceView>(transform);
      experienceView.Space = 16;

      topSeparatorView = UIRect.Create<UIView>(transform);
      topSeparatorView.name = "topSeparatorView";
      // GetSeparatorColor is abstract and is called here during base initialization, so
      // implementations must not depend on fields set in the subclass's own Initialize.
      topSeparatorView.BackgroundColor = GetSeparatorColor();
      topSeparatorView.Height = 1f;

      bottomSeparatorView = UIRect.Create<UIView>(transform);
      bottomSeparatorView.name = "bottomSeparatorView";
      bottomSeparatorView.BackgroundColor = GetSeparatorColor();
      bottomSeparatorView.Height = 1f;
    }

    public void SetState(bool completed, bool currentLevel, bool inProgress)
    {
      isCompleted = completed;
      isCurrent = currentLevel;
      isInProgress = inProgress;

      UpdateState();
    }

    public void SetLevelIcon(string url)
    {
      levelIcon.Url = url;
      UpdateLevelIconColor();
    }

    public void SetExperience(int experience)
    {
      experienceView.Set(experience);
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Shows a start–end range instead of a single value; both overloads request layout because the
    /// view's width can change.
    /// </summary>
    public void SetExperience(int experienceStart, int experienceEnd)
    {
      experienceView.SetExperienceRange(experienceStart, experienceEnd);
      NeedsLayoutChildren = true;
    }

    protected virtual void UpdateState()
    {
      UpdateLevelIconColor();
      UpdateExperienceViewColor();
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // The icon's center sits 60 from the left and at half the height, so at the 120 reference
      // height it is at (60, 60).
      levelIcon.Center = new Vector2(60, Height / 2);

      topSeparatorView.Width = Width;
      topSeparatorView.Left = 0;
      topSeparatorView.Top = 0;

      bottomSeparatorView.Width = Width;
      bottomSeparatorView.Left = 0;
      bottomSeparatorView.Bottom = Height;
    }

    protected UILabel CreateValueLabel()
    {
      var label = LabelFactory.Design3.Create(transform, "value", LabelStyles.Text24Bold, Colors.Design3.Text.Default);
      label.HorizontalOverflow = HorizontalWrapMode.Wrap;
      label.VerticalOverflow = VerticalWrapMode.Truncate;
      label.Alignment = TextAnchor.MiddleRight;
      return label;
    }

    protected string FormatDate(DateTime dateTimeUtc)
    {
      return Backend.Career.CareerHelper.FormatDate(dateTimeUtc);
    }

    /// <summary>
    /// Completed and current levels get a full white icon and others 48% alpha. Until the texture
    /// loads, the texture is cleared and the icon takes the row background, which is clear.
    /// </summary>
    private void UpdateLevelIconColor()
    {
      if (levelIcon.IsLoaded)
      {
        if (isCompleted || isCurrent)
        {
          levelIcon.Color = Color.white;
        }
        else
        {
          levelIcon.Color = new Color(1f, 1f, 1f, 0.48f);
        }
      }
      else
      {
        levelIcon.Texture = null;
        levelIcon.Color = BackgroundColor;
      }
    }

    private void UpdateExperienceViewColor()
    {
      // A completed current level is Jonquil, another completed level is white, and a level that
      // is not completed is 40% white; isInProgress plays no part here.
      if (isCompleted)
      {
        if (isCurrent)
        {
          experienceView.SetColor(Colors.Workouts.Jonquil);
        }
        else
        {
          experienceView.SetColor(Colors.Workouts.White);
        }
      }
      else
      {
        experienceView.SetColor(Colors.Workouts.White40);
      }
    }
    
    protected abstract Color GetSeparatorColor();
  }
}
