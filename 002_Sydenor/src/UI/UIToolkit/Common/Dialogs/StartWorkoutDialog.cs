/*
 * Minimal dialog with a single start button: clicking it closes the dialog first and then invokes
 * the supplied startWorkout callback, if there is one.
 */
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs {
  public class StartWorkoutDialog : UitkDialog {

    public override VisualElement Root { get; }

    public StartWorkoutDialog(Action startWorkout) {

      Root = UitkScreensManager.Instance.GetDialogAsset<StartWorkoutDialog>().CloneTree();
      Root.AssertQ<Button>("StartButton").Clicked(() => CloseAnd(startWorkout));
    }

    private void CloseAnd(Action action) {
      Close();
      action?.Invoke();
    }
  }
}
