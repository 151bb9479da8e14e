/*
 * Shows timed training instructions as a single card over the training screen.
 * InstructionsViewBase adds an InstructionsViewController to its own object in Awake. The
 * controller starts with a default tutorial list of nine interval instructions. InitializeTutorial
 * or Initialize builds a checker matching the instruction type and polls it every half second
 * until the checker reports the last instruction. The checker calls ShowInstruction, which reuses
 * or creates the card, sets its text, lays it out and schedules it to hide after the instruction's
 * display duration. InstructionVisibilityChange reports each show and hide with the instruction
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Instructions;
using JetBrains.Annotations;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Instructions
{
  public class InstructionsViewController : global::PeldaRia.UI.Controller.ViewController
  {
    private List<Backend.Training.Instructions.Instruction> instructions;
    // Current view.
    private InstructionsViewBase view;

    // Interval checker.
    private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(0.5);
    private InstructionsUpdateChecker instructionsUpdateChecker;
    public Action<bool, int> InstructionVisibilityChange { get; set; }

    protected override void Awake()
    {
      base.Awake();

      // The view sits on the same object, since InstructionsViewBase adds this controller to
      // itself.
      view = GetComponent<InstructionsViewBase>();
      // Default list used by InitializeTutorial; Initialize replaces it with the caller's list.
      instructions = new List<Backend.Training.Instructions.Instruction>()
      {
        new IntervalInstruction(I18n.Training.Get("tutorialMessage1")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage2")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage3")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage4")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage5")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage6")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage7")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage8")),
        new IntervalInstruction(I18n.Training.Get("tutorialMessage9")),
      };
    }

    public void InitializeTutorial(ITraining training)
    {
      instructionsUpdateChecker = CreateInstructionsUpdateChecker<IntervalInstruction>(training);
      // Polling stops as soon as the checker reports the final instruction.
      instructionsUpdateChecker.LastInstructionDisplayed = () => CancelInvoke(nameof(UpdateInstructions));
      // The first check runs at once, then one every 0.5 s.
      InvokeRepeating(nameof(UpdateInstructions), 0, (float)UpdateInterval.TotalSeconds);
    }

    public void Initialize<T>(ITraining training, List<T> instructions)
      where T : Backend.Training.Instructions.Instruction
    {
      // A null or empty list sets up nothing: no checker, no polling, and the default list stays.
      if (instructions.IsNullOrEmpty())
      {
        return;
      }

      // The list is stored as the base type, and CreateInstructionsUpdateChecker casts each
      // element back to T.
      this.instructions = instructions.Cast<Backend.Training.Instructions.Instruction>().ToList();
      instructionsUpdateChecker = CreateInstructionsUpdateChecker<T>(training);
      instructionsUpdateChecker.LastInstructionDisplayed = () => CancelInvoke(nameof(UpdateInstructions));
      InvokeRepeating(nameof(UpdateInstructions), 0, (float)UpdateInterval.TotalSeconds);
    }

    private void UpdateInstructions()
    {
      instructionsUpdateChecker.Update();
    }

    private InstructionsUpdateChecker CreateInstructionsUpdateChecker<T>(ITraining training)
      where T : Backend.Training.Instructions.Instruction
    {
      // The checker is chosen by the exact type T, so a subclass of these instruction types
      // reaches the final exception.
      if (typeof(T) == typeof(IntervalInstruction))
      {
        return new IntervalChecker(instructions.Select(x => (IntervalInstruction)x).ToList(), training, ShowInstruction);
      }

      if (typeof(T) == typeof(TimeInstruction))
      {
        return new TimeChecker(instructions.Select(x => (TimeInstruction)x).ToList(), training, ShowInstruction);
      }

      if (typeof(T) == typeof(DistanceInstruction))
      {
        // Distance instructions need RouteTraining; any other training type throws.
        if (training is RouteTraining routeTraining)
        {
          return new DistanceChecker(
            instructions.Select(x => (DistanceInstruction)x).ToList(), 
            routeTraining, 
            ShowInstruction);
        }

        throw new ArgumentException($"Need to provide {typeof(RouteTraining)} as {nameof(training)} for {typeof(T)}");
      }

      throw new ArgumentException($"Unexpected type {typeof(T)}");
    }
    
    private void ShowInstruction(Backend.Training.Instructions.Instruction instruction, int instructionIndex)
    {
      view.ShowInstruction(instruction, instructionIndex);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Cancels every pending invoke on this controller, including the polling.
      CancelInvoke();
    }

    public void Skip(double skippedTime)
    {
      // Only the time-based checker can skip time; with the other checkers the call does nothing.
      if (instructionsUpdateChecker is TimeChecker timeChecker)
      {
        timeChecker.SkipTime(skippedTime);
      }
    }
  }

  public abstract class InstructionsViewBase : UIRect
  {
    /// <summary>
    /// Minimum margin per side, e.g. a width of 1200 leaves at most 1200-490=710 for the card.
    /// </summary>
    private const float InstructionMinOffset = 245;
    private InstructionViewBase displayedInstruction;
    private int displayedInstructionIndex;
    
    [NotNull]
    public InstructionsViewController Controller { get; private set; }
    public bool InstructionDisplayed => displayedInstruction != null;
    /// <summary>
    /// Bottom edge of the current card, or 0 when no card is shown.
    /// </summary>
    public float DisplayedInstructionButton => (displayedInstruction != null) ? displayedInstruction.Bottom : 0;

    protected override void Awake()
    {
      base.Awake();
      
      Controller = this.AddComponent<InstructionsViewController>();
    }
    
    public void ShowInstruction(Backend.Training.Instructions.Instruction instruction, int instructionIndex)
    {
      // If a new instruction arrives while a card is shown, the pending hide is cancelled so the
      // new duration counts from now, and the card is reused.
      if (displayedInstruction != null)
      {
        CancelInvoke(nameof(HideInstruction));
      }
      else
      {
        displayedInstruction = CreateInstruction();
      }
      displayedInstructionIndex = instructionIndex;
      
      displayedInstruction.Text = instruction.Text;
      // Laid out at once so the card resizes to the new text.
      LayoutChildren();
      Invoke(nameof(HideInstruction), (float)instruction.DisplayDuration.TotalSeconds);
      // A replaced instruction gets no hide event; only the show event with the new index fires.
      Controller.InstructionVisibilityChange?.Invoke(true, instructionIndex);
    }
    
    private void HideInstruction()
    {
      if (displayedInstruction == null)
      {
        return;
      }
      Destroy(displayedInstruction.gameObject);
      displayedInstruction = null;
      // Reports the index of the last instruction shown, which may have replaced earlier ones.
      Controller.InstructionVisibilityChange?.Invoke(false, displayedInstructionIndex);
    }
    
    protected abstract InstructionViewBase CreateInstruction();
    
    protected virtual float GetInstructionMinOffset()
    {
      return InstructionMinOffset;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      
      if (displayedInstruction == null)
      {
        return;
      }

      // The card is at most the view width minus the minimum offset on each side, further capped
      // by the card's own maximum, centered, at a fixed top of 130.
      displayedInstruction.TrimSize(Width - 2 * GetInstructionMinOffset());
      displayedInstruction.CenterX = Width / 2;
      displayedInstruction.Top = 130;
    }
  }
}
