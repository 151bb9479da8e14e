/*
 * Mobile variant of the workout training screen; it only supplies the instructions view, creating
 * a mobile one and throwing if one already exists.
 */
using System;
using Sydenor.UI.Training.Instructions;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Training
{
  public class WorkoutTrainingScreenMobile : WorkoutTrainingScreen
  {
    public override void InitInstructionsView()
    {
      if (InstructionsView != null)
      {
        throw new Exception("InstructionsView already created, only one allowed on the screen");
      }
      InstructionsView = UIRect.Create<InstructionsViewMobile>(transform);
    }
  }
}
