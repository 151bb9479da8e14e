/*
 * Mobile instructions view that shows instructions on mobile cards and widens the minimum side
 * offset by the safe-area left offset, keeping cards clear of the safe-area edge.
 */
using JetBrains.Annotations;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.Training.Instructions;
using Sydenor.UI.Common;

namespace Sydenor.UI.Training.Instructions
{
  public class InstructionsViewMobile : InstructionsViewBase
  {
    protected override InstructionViewBase CreateInstruction()
    {
      return Create<InstructionViewMobile>(transform, null);
    }

    protected override float GetInstructionMinOffset()
    {
      return base.GetInstructionMinOffset() + UIUtils.GetSafeLeftOffset();
    }
  }
}
