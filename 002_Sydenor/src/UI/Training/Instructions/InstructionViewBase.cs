/*
 * Rounded, semi-transparent card with one centered, word-wrapped label; subclasses cap its width
 * through GetMaxWidth. Callers set the text, then call TrimSize. TrimSize picks the smaller of the
 * available width and the cap, wraps the label to that width minus the inset on both sides, and
 * sizes the card to the label height plus the insets.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using JetBrains.Annotations;
using UnityEngine;

namespace Sydenor.UI.Training.Instructions
{
  public abstract class InstructionViewBase : UIView
  {
    private int inset = 18;
    private UILabel label;

    protected abstract float GetMaxWidth();

    protected override void Initialize()
    {
      base.Initialize();

      SetCornerRadius(16);
      BackgroundColor = Colors.Black80;

      label = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
      label.EnableWordWrapping = true;
      label.Color = Colors.White;
      label.Alignment = TextAnchor.MiddleCenter;
      label.HorizontalOverflow = HorizontalWrapMode.Wrap;
    }

    public string Text
    {
      get => label.Text;
      set => label.Text = value;
    }

    public float FontSize
    {
      get => label.FontSize;
      set => label.FontSize = value;
    }
    
    public int Inset
    {
      get => inset;
      set => inset = value;
    }
    
    public void TrimSize(float widthAvailable)
    {
      // E.g. 1000 available with an 876 cap and inset 18 wraps the label at 840 and makes the card
      // 876 wide.
      float width = Mathf.Min(widthAvailable, GetMaxWidth());
      label.TrimSize(width - 2 * Inset);
      Size = new Vector2(width, label.Height + 2 * Inset);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      label.Center = Size / 2;
    }
  }
}
