/*
 * Builds and lays out one row of the workout training readout, placing its cells left to right: a
 * title cell (text or icon), a white primary value cell and, for distance and climb, a black
 * secondary value cell. SetTimeType chooses which parts are active, sizes the labels from
 * placeholder texts and fixes the row's Width and Height. UpdateValue then only swaps label texts,
 * formatting numbers by the time type and by the unit system read in Initialize. LayoutChildren
 * positions the cells from those sizes, so SetTimeType has to run before values are shown or laid
 * out.
 */
using Caliburn.Micro;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
  public class TimeValueView : UIView
  {
    /// <summary>
    /// Inset of a value label from the left edge of its cell when a unit follows it. The cell width
    /// adds 24, which is this padding on both sides.
    /// </summary>
    private const float HorizontalPadding = 12;
    
    /// <summary>
    /// Gap between a value label and its unit label. It counts toward the cell width only when the
    /// row has units.
    /// </summary>
    private const float ValueUnitSpacing = 6;

    private UIView titleBackground;
    private UILabel titleLabel;
    private UIImage titleIcon;

    private UIView primaryValueBackground;
    private UILabel primaryValueLabel;
    private UILabel primaryUnitLabel;

    private UIView secondaryValueBackground;
    private UILabel secondaryValueLabel;
    private UILabel secondaryUnitLabel;

    /// <summary>
    /// Set by SetTimeType. The two flags below are derived from it and steer both the formatting in
    /// UpdateValue and the branches taken in LayoutChildren.
    /// </summary>
    private TimeValuesViewController.TimeType timeType;
    private bool hasSecondaryValue;
    private bool hasUnits;
    private UnitSystem unitSystem;

    protected override void Initialize()
    {
      base.Initialize();
      
      this.titleBackground = Create<UIView>(this.transform, nameof(this.titleBackground));
      this.titleBackground.BorderWidth = 1;
      this.titleBackground.BorderColor = Colors.Workouts.White;
      
      // The title label is parented to its bordered background. The icon below sits directly under
      // this view and is centered on that background in LayoutChildren.
      this.titleLabel = LabelFactory.Create(this.titleBackground.transform);
      this.titleLabel.name = nameof(this.titleLabel);
      this.titleLabel.Font = Fonts.Workouts.Roboto700;
      this.titleLabel.Color = Colors.Workouts.White;
      this.titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

      this.titleIcon = Create<UIImage>(this.transform, nameof(this.titleIcon));
      this.titleIcon.name = nameof(this.titleIcon);
      this.titleIcon.Color = Colors.White;
      this.titleIcon.Size = new Vector2(24, 24);
      
      this.primaryValueBackground = Create<UIView>(this.transform, nameof(this.primaryValueBackground));
      this.primaryValueBackground.BackgroundColor = Colors.Workouts.White;

      this.primaryValueLabel = LabelFactory.Create(this.primaryValueBackground.transform);
      this.primaryValueLabel.name = nameof(this.primaryValueLabel);
      this.primaryValueLabel.Font = Fonts.Workouts.Roboto900;
      this.primaryValueLabel.Color = Colors.Workouts.Black;
      this.primaryValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
      this.primaryValueLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Right;

      this.primaryUnitLabel = LabelFactory.Create(this.primaryValueBackground.transform);
      this.primaryUnitLabel.name = nameof(this.primaryUnitLabel);
      this.primaryUnitLabel.Font = Fonts.Workouts.Roboto500;
      this.primaryUnitLabel.Color = Colors.Workouts.Black;
      this.primaryUnitLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
      this.primaryUnitLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
      
      this.secondaryValueBackground = Create<UIView>(this.transform, nameof(this.secondaryValueBackground));
      this.secondaryValueBackground.BackgroundColor = Colors.Workouts.Black;

      this.secondaryValueLabel = LabelFactory.Create(this.secondaryValueBackground.transform);
      this.secondaryValueLabel.name = nameof(this.secondaryValueLabel);
      this.secondaryValueLabel.Font = Fonts.Workouts.Roboto900;
      this.secondaryValueLabel.Color = Colors.Workouts.White;
      this.secondaryValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
      this.secondaryValueLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Right;

      this.secondaryUnitLabel = LabelFactory.Create(this.secondaryValueBackground.transform);
      this.secondaryUnitLabel.name = nameof(this.secondaryUnitLabel);
      this.secondaryUnitLabel.Font = Fonts.Workouts.Roboto500;
      this.secondaryUnitLabel.Color = Colors.Workouts.White;
      this.secondaryUnitLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
      this.secondaryUnitLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;

      // The unit system is read once here. If the profile manager or the user is missing, it falls
      // back to the enum's default, and later profile changes do not reach this view.
      this.unitSystem = IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? default;
    }

    /// <summary>
    /// Placeholder texts such as "00:00:00", "999.9", "-999.9" and "KM" are set so TrimSize can
    /// measure label widths. UpdateValue later replaces the texts without measuring again, so these
    /// measured widths fix the cell sizes.
    /// </summary>
    public void SetTimeType(TimeValuesViewController.TimeType timeType)
    {
      // Appends the type to the object name, for example "_Distance". Each call adds another
      // suffix.
      this.name += $"_{timeType:G}";

      this.timeType = timeType;
      this.hasSecondaryValue = this.HasSecondaryValue(timeType);
      this.hasUnits = this.HasUnits(timeType);

      switch (timeType)
      {
        case TimeValuesViewController.TimeType.Actual:
          this.titleLabel.FontSize = 16;
          this.titleLabel.Text = I18n.Workout.Get("time", true).ToUpper();
          this.titleLabel.TrimSize();
          this.titleIcon.Active = false;
          
          this.primaryValueLabel.FontSize = 20;
          this.primaryValueLabel.Text = "00:00:00";
          this.primaryValueLabel.TrimSize();
          this.primaryUnitLabel.Active = false;
          
          this.secondaryValueBackground.Active = false;
          
          // This Width equals what LayoutChildren produces: a title cell of title width + 24 plus
          // a value cell of value width + 24, hence the extra 48.
          this.Height = 36;
          this.Width = this.titleLabel.Width + this.primaryValueLabel.Width + 48;
          break;
        case TimeValuesViewController.TimeType.Remaining:
          this.titleLabel.FontSize = 16;
          this.titleLabel.Text = I18n.Workout.Get("eta", true).ToUpper();
          this.titleLabel.TrimSize();
          this.titleIcon.Active = false;
          
          this.primaryValueLabel.FontSize = 16;
          this.primaryValueLabel.Text = "00:00:00";
          this.primaryValueLabel.TrimSize();
          this.primaryUnitLabel.Active = false;
          
          this.secondaryValueBackground.Active = false;
          
          // Same layout as Actual, but with a 16-point value font and a row height of 32.
          this.Height = 32;
          this.Width = this.titleLabel.Width + this.primaryValueLabel.Width + 48;
          break;
        case TimeValuesViewController.TimeType.Distance:
          // Distance and climb show an icon instead of title text, and LayoutChildren gives the
          // icon a fixed 48-wide cell.
          this.titleLabel.Active = false;
          this.titleIcon.Active = true;
          this.titleIcon.Sprite = Resources.Load<Sprite>("Images/Workouts/Icons/icon-distance");

          this.primaryValueLabel.FontSize = 20;
          this.primaryValueLabel.Text = "999.9";
          this.primaryValueLabel.TrimSize();
          this.primaryUnitLabel.FontSize = 16;
          this.primaryUnitLabel.Active = true;
          this.primaryUnitLabel.Text = "KM";
          this.primaryUnitLabel.TrimSize();
          
          this.secondaryValueBackground.Active = true;

          this.secondaryValueLabel.FontSize = 20;
          this.secondaryValueLabel.Text = "-999.9";
          this.secondaryValueLabel.TrimSize();
          this.secondaryUnitLabel.FontSize = 16;
          this.secondaryUnitLabel.Active = true;
          this.secondaryUnitLabel.Text = "KM";
          this.secondaryUnitLabel.TrimSize();

          this.Height = 36;
          // This matches LayoutChildren: a 48 icon cell plus each value cell of value + unit + 6 +
          // 24, and the two extra 30s make 60 = 48 + 12. For example, value widths 50 and 60 with
          // units of 20 each give 48 + 150 + 60 = 258.
          this.Width = 48 + this.primaryValueLabel.Width + this.primaryUnitLabel.Width + this.secondaryValueLabel.Width +
                       this.secondaryUnitLabel.Width + 48 + HorizontalPadding;
          break;
        // Identical to Distance except for the icon. The unit placeholder is also "KM" here and
        // serves only for measuring.
        case TimeValuesViewController.TimeType.Climb:
          this.titleLabel.Active = false;
          this.titleIcon.Active = true;
          this.titleIcon.Sprite = Resources.Load<Sprite>("Images/Workouts/Icons/icon-elevation");

          this.primaryValueLabel.FontSize = 20;
          this.primaryValueLabel.Text = "999.9";
          this.primaryValueLabel.TrimSize();
          this.primaryUnitLabel.FontSize = 16;
          this.primaryUnitLabel.Active = true;
          this.primaryUnitLabel.Text = "KM";
          this.primaryUnitLabel.TrimSize();
          
          this.secondaryValueBackground.Active = true;

          this.secondaryValueLabel.FontSize = 20;
          this.secondaryValueLabel.Text = "-999.9";
          this.secondaryValueLabel.TrimSize();
          this.secondaryUnitLabel.FontSize = 16;
          this.secondaryUnitLabel.Active = true;
          this.secondaryUnitLabel.Text = "KM";
          this.secondaryUnitLabel.TrimSize();

          this.Height = 36;
          this.Width = 48 + this.primaryValueLabel.Width + this.primaryUnitLabel.Width + this.secondaryValueLabel.Width +
                       this.secondaryUnitLabel.Width + 48 + HorizontalPadding;
          break;
      }
    }

    /// <summary>
    /// Refreshes label texts only; no TrimSize or layout pass runs, so sizes stay as measured in
    /// SetTimeType. The secondary value is formatted and shown only for types that have a secondary
    /// cell.
    /// </summary>
    public void UpdateValue(double primaryValue, double secondaryValue)
    {
      var primary = this.FormatValue(timeType, primaryValue);

      this.primaryValueLabel.Text = primary.Item1;
      // The unit is upper-cased to match the "KM" placeholders. Time types return an empty unit,
      // which leaves the inactive unit label empty.
      this.primaryUnitLabel.Text = primary.Item2.ToUpper();

      if (!this.hasSecondaryValue)
      {
        return;
      }

      var secondary = this.FormatValue(timeType, secondaryValue);

      this.secondaryValueLabel.Text = secondary.Item1;
      this.secondaryUnitLabel.Text = secondary.Item2.ToUpper();
    }

    /// <summary>
    /// Cells are placed from the sizes set earlier, all at full row height: the title cell at the
    /// origin, the primary cell against the title's right edge, and the secondary cell against the
    /// primary's right edge.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      if (this.titleLabel.Active)
      {
        // The text title cell is 12 wider than its label on each side, and the label is centered
        // inside it.
        this.titleBackground.Size = new Vector2(this.titleLabel.Width + 24, this.Height);
        this.titleBackground.Position = Vector2.zero;
        this.titleLabel.Center = this.titleBackground.Size * 0.5f;
      }
      else
      {
        // The icon variant uses a fixed 48-wide cell. Half the cell size works as the icon's
        // center because the cell sits at the origin of this view.
        this.titleBackground.Size = new Vector2(48, this.Height);
        this.titleBackground.Position = Vector2.zero;
        this.titleIcon.Center = this.titleBackground.Size * 0.5f;
      }

      // For example, a 50-wide value with a 20-wide unit gives 50 + 20 + 6 + 24 = 100. Without
      // units the width is only the value plus 24.
      var primaryWidth = this.primaryValueLabel.Width + (this.hasUnits ? this.primaryUnitLabel.Width + ValueUnitSpacing : 0) + 24;

      this.primaryValueBackground.Size = new Vector2(primaryWidth, this.Height);
      this.primaryValueBackground.Top = this.titleBackground.Top;
      this.primaryValueBackground.Left = this.titleBackground.Right;

      this.primaryValueLabel.CenterY = this.primaryValueBackground.CenterY;

      if (this.hasUnits)
      {
        // With units, the right-aligned value starts at the 12 inset and the unit starts 6 after
        // the value's right edge. These coordinates are relative to the background, which is the
        // labels' parent.
        this.primaryValueLabel.Left = HorizontalPadding;
        this.primaryUnitLabel.CenterY = this.primaryValueLabel.CenterY;
        this.primaryUnitLabel.Left = this.primaryValueLabel.Right + ValueUnitSpacing;
      }
      else
      {
        // Without units, the value is centered horizontally in its cell.
        this.primaryValueLabel.CenterX = this.primaryValueBackground.Width / 2;
      }

      // Time rows have no secondary cell: it was deactivated in SetTimeType and is not sized here.
      if (!this.hasSecondaryValue)
      {
        return;
      }
      
      // Same arithmetic as for the primary cell.
      var secondaryWidth = this.secondaryValueLabel.Width + (this.hasUnits ? this.secondaryUnitLabel.Width + ValueUnitSpacing : 0) + 24;

      this.secondaryValueBackground.Size = new Vector2(secondaryWidth, this.Height);
      this.secondaryValueBackground.Top = this.primaryValueBackground.Top;
      this.secondaryValueBackground.Left = this.primaryValueBackground.Right;
      
      this.secondaryValueLabel.CenterY = this.secondaryValueBackground.CenterY;

      if (this.hasUnits)
      {
        this.secondaryValueLabel.Left = HorizontalPadding;
        this.secondaryUnitLabel.CenterY = this.secondaryValueLabel.CenterY;
        this.secondaryUnitLabel.Left = this.secondaryValueLabel.Right + ValueUnitSpacing;
      }
      else
      {
        this.secondaryValueLabel.CenterX = this.secondaryValueBackground.Width / 2;
      }
    }

    /// <summary>
    /// True only for Distance and Climb. UpdateValue and LayoutChildren skip the secondary cell in
    /// every other case.
    /// </summary>
    private bool HasSecondaryValue(TimeValuesViewController.TimeType timeType)
    {
      switch (timeType)
      {
        case TimeValuesViewController.TimeType.Actual:
        case TimeValuesViewController.TimeType.Remaining:
          return false;
        case TimeValuesViewController.TimeType.Distance:
        case TimeValuesViewController.TimeType.Climb:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Same split as HasSecondaryValue; for the two time types, default here is false.
    /// </summary>
    private bool HasUnits(TimeValuesViewController.TimeType timeType)
    {
      switch (timeType)
      {
        case TimeValuesViewController.TimeType.Actual:
        case TimeValuesViewController.TimeType.Remaining:
          return default;
        case TimeValuesViewController.TimeType.Distance:
        case TimeValuesViewController.TimeType.Climb:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns a pair of value text and unit text. Time types use the shared time formatter with an
    /// empty unit, while Distance and Climb split the backend's formatted parts using the stored
    /// unit system. Any other type yields the default pair, (null, null).
    /// </summary>
    private (string, string) FormatValue(TimeValuesViewController.TimeType timeType, double value)
    {
      switch (timeType)
      {
        case TimeValuesViewController.TimeType.Actual:
        case TimeValuesViewController.TimeType.Remaining:
          return (TimeFormatter.Format(value, TimeFormat.Style1), string.Empty);
        case TimeValuesViewController.TimeType.Distance:
          return this.GetPair(Sydenor.Backend.Utils.Units.FormatDistanceParts(value, this.unitSystem));
        case TimeValuesViewController.TimeType.Climb:
          return this.GetPair(Sydenor.Backend.Utils.Units.FormatClimbParts(value, this.unitSystem));
        default:
          return default;
      }
    }

    /// <summary>
    /// Takes the first two entries of the parts array as number and unit, so the array must hold at
    /// least two.
    /// </summary>
    private (string, string) GetPair(string[] array)
    {
      return (array[0], array[1]);
    }
  }
}
