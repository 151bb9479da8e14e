/*
 * Extends the workout training screen for desktop with a UINavigation graph for directional focus
 * over the menu, pause and workout control buttons. The graph is built in Start. It is rebuilt,
 * after the current selection is cleared, whenever button visibility or interactivity actually
 * changes. The screen also creates the desktop instructions view, once.
 */
using System;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training.Instructions;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Training
{
  public class WorkoutTrainingScreenDesktop : WorkoutTrainingScreen, INavigableScreen
  {
    private UINavigation navigation;

    /// <summary>
    /// These are the last applied button flags. They start false, so a first call with both false
    /// skips the rebuild that Start already did.
    /// </summary>
    private bool skipAndPauseEnabled;
    private bool onlyPause;

    protected override void Initialize()
    {
      base.Initialize();
      navigation = AddComponent<UINavigation>();
    }

    protected override void Start()
    {
      base.Start();
      UpdateNavigation();
    }

    public override void SetWorkoutControlButtons(bool skipAndPauseEnabled, bool showOnlyPause)
    {
      // The base call runs first so that UpdateNavigation sees the new Active and Interactable
      // states.
      base.SetWorkoutControlButtons(skipAndPauseEnabled, showOnlyPause);

      if (this.skipAndPauseEnabled == skipAndPauseEnabled && onlyPause == showOnlyPause)
      {
        return;
      }

      navigation.Deselect();

      UpdateNavigation();

      this.skipAndPauseEnabled = skipAndPauseEnabled;
      onlyPause = showOnlyPause;
    }

    private bool resistanceControlsEnabled;

    public override void SetResistanceControlButtonsEnabled(bool interactable)
    {
      base.SetResistanceControlButtonsEnabled(interactable);

      if (resistanceControlsEnabled == interactable)
      {
        return;
      }

      navigation.Deselect();

      UpdateNavigation();

      resistanceControlsEnabled = interactable;
    }

    public override void InitInstructionsView()
    {
      if (InstructionsView != null)
      {
        throw new Exception("InstructionsView already created, only one allowed on the screen");
      }
      InstructionsView = UIRect.Create<InstructionsViewDesktop>(transform);
    }

    public void UpdateNavigation()
    {
      Node node1 = navigation.Add(menuButton.ButtonComponent);
      // Hidden or disabled buttons are passed to Add as null, while the skip and pause training
      // buttons are not added at all unless they are active and interactable.
      Node node2 = navigation.Add(pauseButton.Active && pauseButton.Interactable ? pauseButton.ButtonComponent : null);
      Node node3 = navigation.Add(workoutControlsView.Active ? workoutControlsView.IncreaseResistanceButton.ButtonComponent : null);
      Node node4 = navigation.Add(workoutControlsView.Active ? workoutControlsView.ResetResistanceButton.ButtonComponent : null);
      Node node5 = navigation.Add(workoutControlsView.Active ? workoutControlsView.DecreaseResistanceButton.ButtonComponent : null);
      Node node6 = (workoutControlsView.Active && workoutControlsView.SkipIntervalButton.Interactable ? navigation.Add(workoutControlsView.SkipIntervalButton.ButtonComponent) : null);
      Node node7 = (workoutControlsView.Active && workoutControlsView.PauseTrainingButton.Interactable ? navigation.Add(workoutControlsView.PauseTrainingButton.ButtonComponent) : null);

      // The menu leads down to increase resistance and left to pause. The resistance, skip and
      // pause training buttons form one vertical chain, with null links wherever a button is
      // absent.
      node1.Down(node3).Left(node2);
      node2?.Down(node3).Right(node1);
      node3?.Up(node1).Down(node4);
      node4?.Up(node3).Down(node5);
      node5?.Up(node4).Down(node6);
      node6?.Up(node5)?.Down(node7);
      node7?.Up(node6);

      // Focus starts on the menu button.
      navigation.Default = node1;
      navigation.UpdateTopology();
    }
  }
}
