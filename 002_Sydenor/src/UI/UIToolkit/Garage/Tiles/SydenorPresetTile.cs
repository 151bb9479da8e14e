/*
 * Wraps a tile template. The constructor finds the title label and the RemoteImage and routes the
 * base class's click handling to TileClicked, passing the tile itself. Set fills the content, and
 * ToggleSelected adds or removes the selected class.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Tiles
{
    /// <summary>
    /// Tile of one of the app's own avatar presets: its title and icon, marked while selected.
    /// </summary>
    public class SydenorPresetTile : TileClickScript
    {
        private const string SelectedClass = "selected";

        private readonly Label title;
        private readonly RemoteImage icon;

        public event Action<SydenorPresetTile> TileClicked;

        public SydenorPresetTile(VisualElement root) : base(root)
        {
            title = root.AssertQ<Label>("Title");
            icon = root.AssertQ<RemoteImage>("Icon");
            Set(() => TileClicked?.Invoke(this));
        }

        public void Set(string presetTitle, string iconUrl)
        {
            // The title is shown in upper case; a null title stays null.
            title.text = presetTitle?.ToUpper();
            icon.Url = iconUrl;
        }

        public void ToggleSelected(bool selected) => tile.EnableInClassList(SelectedClass, selected);
    }
}
