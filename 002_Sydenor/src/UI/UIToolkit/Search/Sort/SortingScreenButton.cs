/*
 * Wraps one row of the sort list: it fills in the label and icon for a sort key, highlights the
 * row on hover and when selected, and runs the given action on click. The selected flag records
 * whether the row should stay highlighted after the mouse leaves.
 */
using System;
using Sydenor.Backend.Sort;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.Sort
{
  public class SortingScreenButton : UitkTemplateScript
  {
    private readonly Button sortingScreenButton;
    private readonly string sortingKey;
    private bool selected;
    private readonly Color selectedColor = new(0.435f, 0.062f, 0.958f, 1);
    private readonly Color defaultColor = new(0, 0, 0, 0);

    public SortingScreenButton(VisualElement root, Sprite buttonSprite, string sortingKey, Action action) : base(root)
    {
      sortingScreenButton = root.AssertQ<Button>("SortingOptionButton");
      root.AssertQ<Label>("Label").text = SortSettingsOptions.GetSortKeyText(sortingKey);
      root.AssertQ("Icon").style.backgroundImage = new StyleBackground(buttonSprite);
      this.sortingKey = sortingKey;

      sortingScreenButton.RegisterCallback<MouseEnterEvent>(e =>
      {
        // Hover always highlights, whether or not the row is selected.
        sortingScreenButton.style.backgroundColor = new StyleColor(selectedColor);
      });

      sortingScreenButton.RegisterCallback<MouseLeaveEvent>(e =>
      {
        if (selected)
          sortingScreenButton.style.backgroundColor = new StyleColor(selectedColor);
        else
          sortingScreenButton.style.backgroundColor = new StyleColor(defaultColor);
      });
      
      sortingScreenButton.Clicked(() =>
      {
        action?.Invoke();
      });
    }

    public void UpdateVisualState(string selectedSortingKey)
    {
      sortingScreenButton.style.backgroundColor = new StyleColor(defaultColor);
      // A null key clears the highlight but leaves the selected flag as it was, so a later mouse
      // leave can bring the highlight back.
      if (selectedSortingKey is not null)
      {
        selected = sortingKey == selectedSortingKey;

        if (selected)
          sortingScreenButton.style.backgroundColor = new StyleColor(selectedColor);
      }
    }
    /// <summary>
    /// Unlike UpdateVisualState(null), this also clears the flag.
    /// </summary>
    public void ResetSelection()
    {
      selected = false;
      sortingScreenButton.style.backgroundColor = new StyleColor(defaultColor);
    }
  }
}
