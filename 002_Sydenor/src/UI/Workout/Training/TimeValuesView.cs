/*
 * Stacks one TimeValueView row per time type in a right-aligned column, creating each row the
 * first time a value for a visible type arrives. It owns the TimeValuesViewController that pushes
 * values in. Which types are visible is decided from the controller's IsDistance and ShowEta
 * flags.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
  public class TimeValuesView : UIRect
  {
    private const float VerticalSpacing = 8;

    private readonly Dictionary<TimeValuesViewController.TimeType, TimeValueView> valueViews =
      new Dictionary<TimeValuesViewController.TimeType, TimeValueView>();

    public TimeValuesViewController Controller { get; private set; }

    /// <summary>
    /// Width of the widest row, or 0 while no row exists.
    /// </summary>
    public float ActualWidth => this.valueViews.Count == 0 ? 0 : this.valueViews.Values.Max(v => v.Width);

    protected override void Awake()
    {
      base.Awake();

      // The controller's Awake looks up this component on the same object, and it sends values
      // back through it.
      this.Controller = this.AddComponent<TimeValuesViewController>();
    }

    private TimeValueView GetOrCreateValueView(TimeValuesViewController.TimeType timeType)
    {
      if (this.valueViews.ContainsKey(timeType))
      {
        return this.valueViews[timeType];
      }

      var view = Create<TimeValueView>(this.transform);
      view.SetTimeType(timeType);

      this.valueViews.Add(timeType, view);

      // A new row changes the stack, so layout runs right away.
      this.NeedsLayoutChildren = true;
      this.LayoutChildrenIfNeeded();

      return view;
    }

    public void UpdateValue(TimeValuesViewController.TimeType timeType, double value, double secondaryValue = 0)
    {
      // Rows for hidden types are never created, even though the controller sends values for every
      // type.
      if (!this.ShowTimeTypeValue(timeType))
      {
        return;
      }

      var v = this.GetOrCreateValueView(timeType);

      if (v == null)
      {
        return;
      }

      v.UpdateValue(value, secondaryValue);
    }

    private bool ShowTimeTypeValue(TimeValuesViewController.TimeType timeType)
    {
      switch (timeType)
      {
        case TimeValuesViewController.TimeType.Actual:
          return true;
        case TimeValuesViewController.TimeType.Remaining:
          return !this.Controller.IsDistance && this.Controller.ShowEta;
        case TimeValuesViewController.TimeType.Distance:
          return this.Controller.IsDistance;
        case TimeValuesViewController.TimeType.Climb:
          return this.Controller.IsDistance;
        default:
          return false;
      }
    }

    public void TrimSize()
    {
      this.Width = this.ActualWidth;
      // For example, rows of height 36 and 32 give 36 + 32 + 8 = 76.
      this.Height = this.valueViews.Values.Sum(v => v.Height) + Mathf.Max(this.valueViews.Count - 1, 0) * VerticalSpacing;

      this.NeedsLayoutChildren = true;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      
      if (this.valueViews.Count == 0)
      {
        return;
      }

      var bottom = this.Height;

      // Rows go from the highest enum value to the lowest, starting at the bottom edge. Each next
      // row's bottom is the previous row's top minus 8, so Actual ends furthest from the bottom
      // edge.
      foreach (var view in this.valueViews.OrderBy(v => (int) v.Key).Select(x => x.Value).Reverse().ToList())
      {
        bottom = PositionView(view);
      }

      float PositionView(TimeValueView v)
      {
        v.Right = this.Width;
        v.Bottom = bottom;

        return v.Top - VerticalSpacing;
      }
    }
  }
}
