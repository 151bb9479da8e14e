/*
 * Mobile instruction card whose width cap is 756 minus twice the safe-area left offset, one offset
 * per side.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using JetBrains.Annotations;
using UnityEngine;

namespace Sydenor.UI.Training.Instructions
{
  public class InstructionViewMobile : InstructionViewBase
  {
    private const float MaxInstructionWidth = 756;

    protected override float GetMaxWidth()
    {
      return MaxInstructionWidth - 2 * UIUtils.GetSafeLeftOffset();
    }
  }
}
