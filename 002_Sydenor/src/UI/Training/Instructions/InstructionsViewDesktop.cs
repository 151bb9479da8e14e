/*
 * Desktop instructions view that shows each instruction on a desktop card and keeps the default
 * side offset.
 */
using JetBrains.Annotations;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.Training.Instructions;

namespace Sydenor.UI.Training.Instructions
{
  public class InstructionsViewDesktop : InstructionsViewBase
  {
    protected override InstructionViewBase CreateInstruction()
    {
      return Create<InstructionViewDesktop>(transform, null);
    }
  }
}
