/*
 * Builds the garage's two section buttons, forwards each click through its own event, and marks
 * the button for the current section with the selected class.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Common
{
  public class GarageSectionButtons : UitkTemplateScript
  {
    private const string SelectedClass = "selected";
    
    public event Action MyGearClicked;
    public event Action PresetsClicked;

    public GarageSectionButtons(VisualElement root, GarageSectionButtonType selectedButton) : base(root)
    {
      var myGearButton = root.AssertQ<Button>("MyGearButton");
      var presetsButton = root.AssertQ<Button>("PresetsButton");
      
      myGearButton.Clicked(() => MyGearClicked?.Invoke());
      presetsButton.Clicked(() => PresetsClicked?.Invoke());
      
      myGearButton.RemoveFromClassList(SelectedClass);
      // Only the matching button gets the selected class, so a value that matches neither case
      // leaves both buttons unmarked.
      switch (selectedButton)
      {
        case GarageSectionButtonType.MyGear:
          myGearButton.AddToClassList(SelectedClass);
          break;
        case GarageSectionButtonType.Presets:
          presetsButton.AddToClassList(SelectedClass);
          break;
      }
    }
  }
}
