/*
 * Builds one item from the template for each preset, appends it to the given ScrollView and starts
 * loading its preview without waiting. Clicks come back through ItemSelectClicked and
 * ItemEditClicked with the preset's index in presets, and loadPreview receives that same index.
 * Elements already in the list are left in place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage
{
    /// <summary>
    /// The horizontal list of the rider's own presets: one item a preset with its title and a
    /// rendered preview, a select and an edit button; the preset in use is marked.
    /// </summary>
    public class AvatarPresetSetupScrollView
    {
        private const string CurrentClass = "current";

        public event Action<int> ItemSelectClicked;
        public event Action<int> ItemEditClicked;

        public void Init(ScrollView list, VisualTreeAsset itemTemplate, List<AvatarGaragePresetData> presets,
            Func<int, Task<Texture2D>> loadPreview, string currentPresetId)
        {
            for (int i = 0; i < presets.Count; i++)
            {
                // Copied per iteration, so each click handler and preview load keeps its own index
                // rather than the loop's final value.
                int index = i;
                VisualElement item = itemTemplate.Instantiate();
                list.Add(item);

                item.AssertQ<Label>("Title").text = presets[i].Title;
                // Only the preset whose Id equals currentPresetId gets the current class.
                item.EnableInClassList(CurrentClass, presets[i].Id == currentPresetId);
                item.AssertQ<Button>("SelectButton").clicked += () => ItemSelectClicked?.Invoke(index);
                item.AssertQ<Button>("EditButton").clicked += () => ItemEditClicked?.Invoke(index);

                VisualElement preview = item.AssertQ("Preview");
                LoadPreviewAsync(preview, loadPreview, index).AsyncCall();
            }
        }

        private static async Task LoadPreviewAsync(VisualElement preview, Func<int, Task<Texture2D>> loadPreview, int index)
        {
            Texture2D texture = await loadPreview(index);
            // A null texture leaves the template's background as it is.
            if (texture != null)
            {
                preview.style.backgroundImage = new StyleBackground(texture);
            }
        }
    }
}
