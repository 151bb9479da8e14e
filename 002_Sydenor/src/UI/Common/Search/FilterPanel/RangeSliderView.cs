/*
 * Provides a two-handle range slider with min and max input boxes. It keeps a nullable lower and
 * upper bound, where null means that end has no bound. Linear mode uses slider positions as values
 * directly; Discrete snaps handles to indices of a value array; SegmentedRange interpolates
 * between neighbouring array entries. Slider drags, typed inputs and the Values setter all pass
 * through ValidateLowerValue or ValidateUpperValue, then silently move the handles, reformat both
 * inputs and raise ValueChanged. SetRange, SetDiscreteValues or SetSegmentedRangeValues must run
 * before values are set, because validation reads the slider range or the mapping array.
 */
using System;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Search.FilterPanel
{
  public class RangeSliderView : UIRect, IFilterSection
  {
    /// <summary>
    /// In Linear mode, a value within 0.1 of either end of the slider range counts as no bound
    /// (null).
    /// </summary>
    private const float EdgeZone = 0.1f;
    private const float InputWidth = 360f;

    private enum SliderMode
    {
      Linear,
      Discrete,
      SegmentedRange
    }

    private UIRangeSlider slider;
    private RangeSliderInputView minInput;
    private RangeSliderInputView maxInput;
    private SliderMode mode;
    private int decimalPlaces;
    /// <summary>
    /// Maps an index to a value in Discrete and SegmentedRange modes, and is null in Linear mode.
    /// Its first and last entries are treated as the lower and upper ends.
    /// </summary>
    private float[] mapping;
    /// <summary>
    /// These hold the current bounds after validation, and null means that end is open.
    /// </summary>
    private float? lastLowerValue;
    private float? lastUpperValue;

    public Action<float?, float?> ValueChanged;
    public int DecimalPlaces
    {
      get => decimalPlaces;
      set
      {
        decimalPlaces = value;
        // Changing the precision reformats both inputs right away.
        FormatInputs();
      }
    }

    public string Unit
    {
      set
      {
        minInput.SetUnit(value);
        maxInput.SetUnit(value);
      }
    }

    public (float? min, float? max) Values
    {
      get => (lastLowerValue, lastUpperValue);
      set
      {
        // The setter moves the handles silently and then raises ValueChanged exactly once on its
        // own.
        lastLowerValue = ValidateLowerValue(value.min);
        lastUpperValue = ValidateUpperValue(value.max);
        SetSliderValuesWithoutNotify(lastLowerValue, lastUpperValue);
        FormatInputs();
        TriggerValueChanged();
      }
    }

    public void SetRange((float, float) range)
    {
      SetRange(range.Item1, range.Item2);
    }

    public void SetRange(float min, float max)
    {
      mode = SliderMode.Linear;
      mapping = null;
      // Switching mode clears both bounds without raising ValueChanged.
      lastLowerValue = lastUpperValue = null;
      // The range is widened by 0.2 at each end so that handles resting there fall inside EdgeZone
      // and read as null. With SetRange(0, 100) the slider spans -0.2 to 100.2. A value of 0 stays
      // 0, because it is above -0.1, while 100.15 becomes null.
      slider.ValueRange = (min - 0.2f, max + 0.2f);
      slider.WholeNumbers = false;
      SetSliderValuesWithoutNotify(null, null);
      FormatInputs();
    }

    public void SetDiscreteValues(float[] sliderValues)
    {
      mode = SliderMode.Discrete;
      mapping = sliderValues;
      lastLowerValue = lastUpperValue = null;
      // The handles move over whole indices, from 0 to Length-1.
      slider.ValueRange = (0, mapping.Length - 1);
      slider.WholeNumbers = true;
      SetSliderValuesWithoutNotify(null, null);
      FormatInputs();
    }

    public void SetSegmentedRangeValues(float[] sliderValues)
    {
      mode = SliderMode.SegmentedRange;
      mapping = sliderValues;
      lastLowerValue = lastUpperValue = null;
      slider.ValueRange = (0, mapping.Length - 1);
      // The handles move over fractional index positions, which are interpolated between entries.
      slider.WholeNumbers = false;
      SetSliderValuesWithoutNotify(null, null);
      FormatInputs();
    }

    public void SetValuesToDefault()
    {
      lastLowerValue = lastUpperValue = null;
      SetSliderValuesWithoutNotify(null, null);
      FormatInputs();
      // Unlike the mode setters, resetting to default raises ValueChanged.
      TriggerValueChanged();
    }

    protected override void Initialize()
    {
      base.Initialize();
      LayoutChildrenMode = LayoutChildrenModeType.Width;

      slider = Create<UIRangeSlider>(transform, "slider");
      slider.Background.BackgroundColor = Colors.Design3.Background.Canvas;
      slider.BackgroundThickness = 12f;
      slider.Background.CornerRadius = Vector4.one * (slider.BackgroundThickness * 0.5f);
      slider.Fill.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
      slider.HandleLower.BackgroundColor = slider.HandleUpper.BackgroundColor =
        Colors.Design3.NonContextual.ElectricIndigo.Default;
      slider.ValueChanged = OnSliderValueChange;
      slider.BackgroundInset = 0f;

      AddHandleIcon(slider.HandleLower);
      AddHandleIcon(slider.HandleUpper);

      minInput = CreateInput("minInput", I18n.Get("SearchFilterSliderMin"), OnMinInputValueChanged);
      maxInput = CreateInput("maxInput", I18n.Get("SearchFilterSliderMax"), OnMaxInputValueChanged);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      slider.Size = new Vector2(Width, 56f);
      slider.HandleLower.CornerRadius = slider.HandleUpper.CornerRadius = Vector4.one * (slider.Height * 0.5f);
      maxInput.Right = Width;
      minInput.Top = maxInput.Top = slider.Bottom + 24f;
      Height = minInput.Bottom;
    }

    private RangeSliderInputView CreateInput(string goName, string titleText, UnityAction<string> onValueChanged)
    {
      var input = Create<RangeSliderInputView>(transform, goName);
      input.Size = new Vector2(InputWidth, 80f);
      input.SetTitle(titleText);
      input.ValueChanged = onValueChanged;
      return input;
    }

    private static void AddHandleIcon(UIView handle)
    {
      var icon = Create<UIImage>(handle.transform, handle.name + "_icon");
      icon.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-drag");
      icon.Color = Colors.Design3.Icon.Active;
      icon.RectTransform.pivot = icon.RectTransform.anchorMin = icon.RectTransform.anchorMax = Vector2.one * 0.5f;
      icon.RectTransform.sizeDelta = Vector2.one * 32f;
    }

    private void SetSliderValuesWithoutNotify(float? lower, float? upper)
    {
      // Detaching the handler keeps the assignment below from feeding back into
      // OnSliderValueChange and overwriting the stored bounds.
      slider.ValueChanged = null; 
      if (mode == SliderMode.Linear)
      {
        slider.Value = (lower ?? slider.ValueRange.min, upper ?? slider.ValueRange.max);
      }
      else if (mode == SliderMode.Discrete)
      {
        // Each handle goes to the index of the closest mapping entry. For example, with {1, 5,
        // 10}, the value 6 lands on index 1, and a null bound goes to the matching end.
        var lowerGranularityIndex = ClosestGranularityIndex(lower);
        var upperGranularityIndex = ClosestGranularityIndex(upper);
        slider.Value = (lowerGranularityIndex ?? 0, upperGranularityIndex ?? mapping.Length - 1);
      }
      else
      {
        var lowerSliderValue = ValueToSliderSegmented(lower);
        var upperSliderValue = ValueToSliderSegmented(upper);
        slider.Value = (lowerSliderValue ?? 0, upperSliderValue ?? mapping.Length - 1);
      }

      slider.ValueChanged = OnSliderValueChange;
    }

    private void OnSliderValueChange(float min, float max)
    {
      if (mode == SliderMode.Linear)
      {
        lastLowerValue = ValidateLowerValue(min);
        lastUpperValue = ValidateUpperValue(max);
      }
      else if (mode == SliderMode.Discrete)
      {
        // Positions are rounded to an index before lookup, and the end entries then validate to
        // null.
        var minInt = Mathf.RoundToInt(min);
        var maxInt = Mathf.RoundToInt(max);
        lastLowerValue = ValidateLowerValue(mapping[minInt]);
        lastUpperValue = ValidateUpperValue(mapping[maxInt]);
      }
      else
      {
        lastLowerValue = ValidateLowerValue(SliderValueToValueSegmented(min));
        lastUpperValue = ValidateUpperValue(SliderValueToValueSegmented(max));
      }

      FormatInputs();
      TriggerValueChanged();
    }

    private void OnMinInputValueChanged(string input)
    {
      // Text that does not parse is ignored, and nothing is reformatted or raised.
      if (!float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
      {
        return;
      }

      lastLowerValue = ValidateLowerValue(val);
      SetSliderValuesWithoutNotify(lastLowerValue, lastUpperValue);
      FormatInputs();
      TriggerValueChanged();
    }

    private void OnMaxInputValueChanged(string input)
    {
      if (!float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
      {
        return;
      }

      lastUpperValue = ValidateUpperValue(val);
      SetSliderValuesWithoutNotify(lastLowerValue, lastUpperValue);
      FormatInputs();
      TriggerValueChanged();
    }

    private float? ValidateLowerValue(float? value)
    {
      // Null and NaN both mean no bound.
      if (value == null || float.IsNaN(value.Value)) return null;

      if (mode == SliderMode.Linear)
      {
        var clamped = Mathf.Clamp(value.Value, slider.ValueRange.min, slider.ValueRange.max);
        return clamped < (slider.ValueRange.min + EdgeZone) ? null : clamped;
      }

      // In mapped modes, a value clamped to the first entry becomes null. With {0, 10, 50}, the
      // value 0 gives a null lower bound and 60 clamps to 50.
      var clampedVal = Mathf.Clamp(value.Value, mapping.First(), mapping.Last());
      return clampedVal <= mapping.First() ? null : clampedVal;
    }

    private float? ValidateUpperValue(float? value)
    {
      if (value == null || float.IsNaN(value.Value)) return null;

      if (mode == SliderMode.Linear)
      {
        var clamped = Mathf.Clamp(value.Value, slider.ValueRange.min, slider.ValueRange.max);
        return clamped > (slider.ValueRange.max - EdgeZone) ? null : clamped;
      }

      var clampedVal = Mathf.Clamp(value.Value, mapping.First(), mapping.Last());
      // Likewise, a value at or above the last entry is an open upper bound.
      return clampedVal >= mapping.Last() ? null : clampedVal;
    }

    private void FormatInputs()
    {
      var (min, max) = Values;
      // A null bound empties the field.
      minInput.SetValue(min.HasValue ? RoundValue(min.Value).ToString(CultureInfo.InvariantCulture) : null);
      maxInput.SetValue(max.HasValue ? RoundValue(max.Value).ToString(CultureInfo.InvariantCulture) : null);
    }

    private float RoundValue(float value)
    {
      if (DecimalPlaces <= 0)
      {
        return Mathf.Round(value);
      }

      // For example, with 2 decimal places, 3.14159 is multiplied by 100 to give 314.159, rounded
      // to 314, and divided to give 3.14.
      return Mathf.Round(value * Mathf.Pow(10, DecimalPlaces)) / Mathf.Pow(10, DecimalPlaces);
    }

    private void TriggerValueChanged()
    {
      var (min, max) = Values;
      ValueChanged?.Invoke(min, max);
    }

    private int? ClosestGranularityIndex(float? value)
    {
      if (value == null || float.IsNaN(value.Value)) return null;
      return mapping.Select((x, i) => (x, i))
        .MinBy(x => Mathf.Abs(x.x - value.Value))
        .i;
    }

    private float? ValueToSliderSegmented(float? value)
    {
      if (value == null || float.IsNaN(value.Value))
      {
        return null;
      }

      // The ends map to the outer positions, and an exact entry maps to its own index.
      if (value <= mapping.First())
      {
        return 0f;
      }

      if (value >= mapping.Last())
      {
        return mapping.Length - 1;
      }

      if (mapping.Contains(value.Value))
      {
        return Array.IndexOf(mapping, value.Value);
      }

      // Between entries, the position is interpolated. With {0, 10, 50} and the value 30, index1
      // is 1 (value 10) and index2 is 2 (value 50), so t = 20/40 and the result is 1.5.
      var index1 = mapping.Select((x, i) => (x, i))
        .Where(x => x.x < value)
        .MaxBy(x => x.x)
        .i;
      var index2 = mapping.Select((x, i) => (x, i))
        .Where(x => x.x > value)
        .MinBy(x => x.x)
        .i;

      var min = mapping[index1];
      var max = mapping[index2];

      return Mathf.Lerp(index1, index2, (value.Value - min) / (max - min));
    }

    private float? SliderValueToValueSegmented(float? value)
    {
      if (value == null || float.IsNaN(value.Value))
      {
        return null;
      }

      if (value <= 0)
      {
        return mapping.First();
      }

      if (value >= mapping.Length - 1)
      {
        return mapping.Last();
      }

      // This is the inverse of ValueToSliderSegmented: the position 1.5 reads entries 10 and 50
      // and returns 30. At a whole position, floor and ceil match, so the entry itself is
      // returned.
      var index1 = Mathf.FloorToInt(value.Value);
      var index2 = Mathf.CeilToInt(value.Value);

      var min = mapping[index1];
      var max = mapping[index2];

      return Mathf.Lerp(min, max, value.Value - index1);
    }

    public Node.NavBox GetBorderNodes(UINavigation navigation)
    {
      var sliderMin = navigation.Add(slider.SliderLowerComponent);
      var sliderMax = navigation.Add(slider.SliderUpperComponent);

      var inputMin = minInput.GetNode(navigation);
      var inputMax = maxInput.GetNode(navigation);

      // FilterPanelView uses Top, the lower handle, as this section's entry from above. It uses
      // the third argument, the min input, as its Bottom for the section below to move up into.
      return new Node.NavBox(sliderMin, sliderMax, inputMin, sliderMin);
    }

    public void Navigation(UINavigation navigation, Node.NavBox neighbours, RectTransform panel, bool last)
    {
      var sliderMin = navigation.Add(slider.SliderLowerComponent);
      var sliderMax = navigation.Add(slider.SliderUpperComponent);

      var inputMin = minInput.GetNode(navigation);
      var inputMax = maxInput.GetNode(navigation);

      // Down moves from the lower handle to the upper handle, then to the min input, then to the
      // max input, then out to the next neighbour. The min input's Right also goes to the max
      // input.
      sliderMin.Up(neighbours.Top).Down(sliderMax);
      sliderMax.Up(sliderMin).Down(inputMin);
      inputMin.Up(sliderMin).Right(inputMax).Down(inputMax);
      inputMax.Up(inputMin).Left(inputMin).Down(neighbours.Bottom);
    }

    public Action NeedsNavigationUpdate { get; set; }
  }
}
