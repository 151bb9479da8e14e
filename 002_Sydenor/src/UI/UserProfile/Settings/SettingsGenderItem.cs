/*
 * Settings row that edits gender with a two-entry dropdown shown in place of the read-only value
 * label. StartEdit swaps the label and edit icon for the dropdown and save button, ends the edit
 * of whatever other item the inherited currentlyEditedSettingsItem points to, and opens the entry
 * list. EndEdit reverses the swap and clears that reference. SaveChanges passes the chosen index
 * to changeValueAction, shows the chosen text and then ends editing.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile.Settings
{
  public class SettingsGenderItem : SettingsItem
  {
    public UIDropdown Dropdown;

    private UIView borderView;

    protected override void Initialize()
    {
      base.Initialize();

      // The dropdown stays hidden except while editing. Its entry order fixes the index passed to
      // changeValueAction on save: 0 for male, 1 for female.
      Dropdown = DropdownFactory.Workouts.Create(transform, "Dropdown", ButtonSize.Plain);
      Dropdown.AddItem(I18n.Other.Get("userProfileGenderMale"));
      Dropdown.AddItem(I18n.Other.Get("userProfileGenderFemale"));
      Dropdown.Hidden = true;

      // The border sits inside the entry list. It ignores masks and is not a raycast target, so
      // taps still reach the entries beneath it.
      borderView = UIRect.Create<UIView>(Dropdown.ItemsView.transform, "borderView");
      borderView.CornerRadius = 12f * Vector4.one;
      borderView.ImageComponent.maskable = false;
      borderView.RaycastTarget = false;
      borderView.BorderWidth = 1f;
      borderView.BorderColor = Colors.Workouts.White24;
    }

    protected override void CheckForDeselectOnTvOS()
    {
      // Focus still counts as inside this item when it is on the dropdown, the save button, the
      // row itself or any dropdown entry. Focus anywhere else runs the deselect path.
      if (EventSystem.current.currentSelectedGameObject != Dropdown.gameObject &&
          EventSystem.current.currentSelectedGameObject != SaveButton.gameObject &&
          EventSystem.current.currentSelectedGameObject != gameObject &&
          !IsAnyOfDropdownSelected())
      {
        OnDeselect(null);
      }
    }

    private bool IsAnyOfDropdownSelected()
    {
      for (var i = 0; i < Dropdown.ItemCount; i++)
      {
        if (Dropdown.GetItem(i).gameObject == EventSystem.current.currentSelectedGameObject)
        {
          return true;
        }
      }

      return false;
    }

    protected override void StartEdit()
    {
      valueLabel.Hidden = true;
      editIcon.Hidden = true;

      SaveButton.Hidden = false;
      Dropdown.Hidden = false;

      // Another item's edit is ended first, so its controls close before this item takes over the
      // shared reference.
      if (currentlyEditedSettingsItem && currentlyEditedSettingsItem != this)
      {
        currentlyEditedSettingsItem.EndEdit();
      }

      currentlyEditedSettingsItem = this;

      // Preselects the dropdown with the value currently shown, then opens the entry list straight
      // away.
      Dropdown.Text = valueLabel.Text;
      Dropdown.ItemsView.Active = true;

      editing = true;
    }

    public override void EndEdit()
    {
      SaveButton.Hidden = true;
      Dropdown.Hidden = true;

      valueLabel.Hidden = false;
      editIcon.Hidden = false;

      editing = false;

      currentlyEditedSettingsItem = null;
    }

    public override void SaveChanges()
    {
      // With nothing selected the method returns early and editing stays open.
      if (Dropdown.SelectedIndex < 0)
      {
        return;
      }

      changeValueAction(Dropdown.SelectedIndex);
      var newValue = Dropdown.GetItem(Dropdown.SelectedIndex).Text;
      Dropdown.Text = newValue;

      SetValue(newValue);

      EndEdit();
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      Dropdown.Width = 151;
      Dropdown.Height = 56;
      Dropdown.Left = titleColumnWidth + 20;
      Dropdown.CenterY = Height / 2f;
      borderView.Size = Dropdown.ItemsView.Size;
      borderView.Position = Vector2.zero;

      // Until the entry list has been measured its width is 0, which leaves the border at size
      // zero. Requesting another layout pass copies the real size once it exists.
      if (Dropdown.ItemsView.Width == 0)
      {
        NeedsLayoutChildren = true;
      }
    }
  }
}
