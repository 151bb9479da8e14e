/*
 * Training dialog with a muted heading, the inherited training-time icon and label on the left,
 * and a finish button on the right. Pressing the button calls FinishButtonAction if it is set.
 * SetPreferredSize grows the base size so that the button and the wider of the two labels fit side
 * by side. LayoutChildren stacks the heading above the icon row, then shifts that block so its
 * middle shares a vertical center with the button.
 */
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.UI.Common.Buttons;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Dialog
{
  public class CoolDownDialog : TrainingDialog
  {
    private SimpleButton finishButton;
    private UILabel cooldownLabel;
    public Action FinishButtonAction;

    protected override void Initialize()
    {
      base.Initialize();
      
      cooldownLabel = LabelFactory.Design3.Create(transform, "cooldownLabel", HeadingStyle, Colors.Design3.Text.Muted,
        I18n.Training.Get("cooldownDialogTitle"));
      // The lambda reads FinishButtonAction at click time, so the action can be assigned or
      // replaced after Initialize has run.
      finishButton = AddButton(I18n.Training.Get("finishButton"), DialogActionStyle.Default, () => { FinishButtonAction?.Invoke(); }, "finishButton");
    }

    public override void SetPreferredSize()
    {
      base.SetPreferredSize();

      // Extending the size of the dialog so it can hold the button on the right half.
      Width = Mathf.Max(Width, finishButton.Width + ValueSpacing.x + Mathf.Max(trainingTimeLabel.Width, cooldownLabel.Width));
      // Height is the taller of two columns, each with vertical insets: the button alone, or the
      // heading plus spacing plus icon.
      Height = Mathf.Max(Insets.topBottom + finishButton.Height,
        Insets.topBottom + trainingTimeIcon.Height + ValueSpacing.y + cooldownLabel.Height);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // centerY is the middle of the content area below the top inset, e.g. top inset 10 and
      // content 60 give 40.
      var contentHeight = Mathf.Max(finishButton.Height, trainingTimeLabel.Height + ValueSpacing.y + cooldownLabel.Height);
      var centerY = Insets.top + contentHeight / 2;

      cooldownLabel.Left = Insets.left;
      cooldownLabel.Top = 0;
      
      trainingTimeIcon.Left = Insets.left;
      trainingTimeIcon.Top = cooldownLabel.Bottom + ValueSpacing.y;

      trainingTimeLabel.Left = trainingTimeIcon.Right + 16;
      trainingTimeLabel.CenterY = trainingTimeIcon.CenterY;

      // The heading starts at Top 0, so the time label's bottom approximates the stacked block's
      // height; half of it is the block's own middle.
      var labelsBlockHeight = trainingTimeLabel.Bottom / 2;

      // All three shift by the same amount so the block's middle lands on centerY, e.g. centerY 40
      // with a block bottom of 50 moves each item down by 15.
      cooldownLabel.Top += centerY - labelsBlockHeight;
      trainingTimeIcon.Top += centerY - labelsBlockHeight;
      trainingTimeLabel.Top += centerY - labelsBlockHeight;

      finishButton.Right = Width - Insets.right;
      finishButton.CenterY = centerY;
    }
  }
}
