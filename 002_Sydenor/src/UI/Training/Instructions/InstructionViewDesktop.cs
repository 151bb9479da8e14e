/*
 * Desktop instruction card whose width is capped at a fixed 876, with no safe-area adjustment.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using JetBrains.Annotations;
using UnityEngine;

namespace Sydenor.UI.Training.Instructions
{
  public class InstructionViewDesktop : InstructionViewBase
  {
    private const float MaxInstructionWidth = 876;

    protected override float GetMaxWidth()
    {
      return MaxInstructionWidth;
    }
  }
}
