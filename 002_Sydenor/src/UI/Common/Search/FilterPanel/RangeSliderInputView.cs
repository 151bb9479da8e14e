/*
 * Shows one bordered row with a title, a numeric input field and a unit label, used for one end of
 * a range slider. Typing is limited to integer characters, and text that parses as a negative
 * integer is rewritten as its absolute value. The field's text is reported through ValueChanged
 * when Enter submits or when the field loses focus. The "-" placeholder is hidden while the field
 * is selected and recoloured after a submit or a deselect.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Search.FilterPanel
{
  public class RangeSliderInputView : UIView
  {
    public UnityAction<string> ValueChanged;

    private UILabel titleLabel;
    private UILabel unitLabel;
    private UIInputField valueInput;

    /// <summary>
    /// A new style is built on every access. It is used to create the field and to restore the
    /// placeholder colour.
    /// </summary>
    private static InputFieldStyle InputStyle =>
      new InputFieldStyle(120f, 36f,
      Colors.Clear,
      LabelStyles.Text32ExtraBold,
      Colors.Design3.Text.Default, Colors.Design3.Text.Default, 1);

    protected override void Initialize()
    {
      base.Initialize();

      BackgroundColor = Colors.Design3.Background.Canvas;
      BorderColor = Colors.Design3.Border.Secondary;
      BorderWidth = 2f;

      titleLabel = LabelFactory.Design3.Create(transform, "titleLabel",
        LabelStyles.Text24, Colors.Design3.Text.Muted);
      unitLabel = LabelFactory.Design3.Create(transform, "titleLabel",
        LabelStyles.Text24, Colors.Design3.Text.Muted);

      valueInput = InputFieldFactory.Design3.Create(transform, "valueInput", InputStyle,
        s =>
        {
          // For example, "-5" becomes "5". Text that does not parse, or parses as zero or more, is
          // left as it is.
          if (int.TryParse(s, out var val) && val < 0)
          {
            valueInput.Text = Mathf.Abs(val).ToString();
          }
        });
      valueInput.Label.HorizontalAlignment = HorizontalAlignmentOptions.Right; 
      valueInput.ContentType = TMP_InputField.ContentType.DecimalNumber;
      valueInput.InputFieldComponent.characterValidation = TMP_InputField.CharacterValidation.Integer;
      valueInput.Insets = Insets.zero;
      valueInput.PlaceholderText = "-";
      valueInput.Placeholder.HorizontalAlignment = HorizontalAlignmentOptions.Right;
      valueInput.OnSelected.AddListener(_ => valueInput.Placeholder.Color = Colors.Clear);
      valueInput.OnDeselected.AddListener(_ => valueInput.Placeholder.Color = InputStyle.PlaceholderColor);
      // Deselecting always submits with true, so leaving the field reports its text even when
      // Enter was not pressed.
      valueInput.OnDeselected.AddListener(_ => Submit(true));
      // Enter forwards its bool to Submit, which raises ValueChanged only when that bool is true.
      valueInput.OnEnterPressed.AddListener(Submit);
      valueInput.OnFocusedSelectAll = true;
    }

    public void SetTitle(string titleText)
    {
      titleLabel.Text = titleText;
      titleLabel.TrimSize();
    }

    public void SetUnit(string unitText)
    {
      unitLabel.Text = unitText;
      unitLabel.TrimSize();
    }

    public void SetValue(string value)
    {
      valueInput.Text = value;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      titleLabel.CenterY = unitLabel.CenterY = valueInput.CenterY = Height * 0.5f;
      titleLabel.Left = 24f;
      unitLabel.Right = Width - 24f;

      // The field fills the gap between the two labels, with 33 on each side. For example, if the
      // title's Right is 104 and the unit's Left is 296, the field is 126 wide and its Right is at
      // 263. This uses the label sizes set by TrimSize in SetTitle and SetUnit.
      valueInput.Width = (unitLabel.Left - titleLabel.Right) - (2*33f);
      valueInput.Right = unitLabel.Left - 33f;
    }

    public Node GetNode(UINavigation navigation)
    {
      // Only the field's input component is registered as a navigation node.
      return navigation.Add(valueInput.InputFieldComponent, "RangeSliderInputView", true, null,
        Node.ModePresetLegacy);
    }

    private void Submit(bool b)
    {
      // With false, ValueChanged is not raised, but the placeholder colour is still restored.
      if (b)
      {
        ValueChanged?.Invoke(valueInput.Text);
      }
      valueInput.Placeholder.Color = InputStyle.PlaceholderColor;
    }
  }
}
