/*
 * Fills the header of a power control workout detail page with the title, an optional collapsible
 * description and a coins-per-minute attribute. Set runs when the header container loads. It shows
 * the description box only for non-empty text, collapses runs of blank lines, and makes the box
 * open the full text in a dialog. Whether the box shows a More marker and reacts to clicks is
 * decided after layout by UpdateDescriptionElision. That method runs from Set and also whenever
 * the description label's geometry changes.
 */
using System.Text.RegularExpressions;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Content.ControlWorkout;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class PowerControlWorkoutHeader : DetailContainerScript
    {
        private readonly Label title;
        private readonly VisualElement descriptionBox;
        private readonly Label description;
        private readonly VisualElement descriptionMore;
        private readonly Label coins;

        public PowerControlWorkoutHeader(VisualElement root, DetailPageHeaderContainer<PowerControlWorkoutHeaderViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public PowerControlWorkoutHeader(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageHeaderContainer<PowerControlWorkoutHeaderViewModel>>(Set);

            title = root.AssertQ<Label>("Title");
            descriptionBox = root.AssertQ("Description");
            description = root.AssertQ<Label>("Text");
            descriptionMore = descriptionBox.AssertQ("More");
            VisualElement attributes = root.AssertQ("Attributes");
            coins = attributes.AssertQ("Coins").AssertQ<Label>();

            // Kept hidden until Set knows whether there is any description text to show.
            descriptionBox.SetDisplay(false);
            description.RegisterCallback<GeometryChangedEvent>(_ => UpdateDescriptionElision(), TrickleDown.NoTrickleDown);
        }

        private void Set(DetailPageHeaderContainer<PowerControlWorkoutHeaderViewModel> container)
        {
            var data = container.Data;

            title.text = container.Data.Title.ToUpper();

            if (string.IsNullOrEmpty(data.Description))
            {
                descriptionBox.SetDisplay(false);
            }
            else
            {
                descriptionBox.SetDisplay(true);
                description.text = RemoveLineSpaces(data.Description);
                // The click opens the full description as received, not the version with collapsed
                // blank lines.
                descriptionBox.Clicked(() => ShowDescriptionDialog(data.Description),"showfulldescription");
                UpdateDescriptionElision();
            }

            // The coin rate comes from the slope workout formatter and does not depend on the
            // loaded data.
            var coinsFormatter = SlopeControlWorkoutFormatter.CoinsPerMinute;
            coins.text = coinsFormatter.GetFormattedValue();
        }

        private void ShowDescriptionDialog(string text)
        {
            var dialog = new DescriptionDialog(text);
            UI.Common.ScreenSystem.Screens.ShowUitkDialog(dialog, true);
        }

        private void UpdateDescriptionElision()
        {
            // Deferred to a later scheduler tick so that the layout height and isElided reflect
            // the new text; labels that are off the panel or hidden are skipped.
            description.schedule.Execute(() =>
            {
                if (description.panel != null && description.GetDisplay())
                {
                    // At a height of 20 or less nothing is changed, so the More marker and the
                    // click handling keep their previous state.
                    if (description.layout.height > 20)
                    {
                        if (description.isElided)
                        {
                            descriptionMore.SetDisplay(true);
                            descriptionBox.focusable = true;
                            descriptionBox.pickingMode = PickingMode.Position;
                        }
                        else
                        {
                            descriptionMore.SetDisplay(false);
                            descriptionBox.focusable = false;
                            descriptionBox.pickingMode = PickingMode.Ignore;
                        }
                    }
                }
            }).ExecuteLater(0);
        }


        private static string RemoveLineSpaces(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // Collapses two or more line breaks, each with any whitespace after it, into one
            // newline, so a, a blank line, a whitespace-only line and b become a and b on
            // consecutive lines; a single line break is left as it is.
            return Regex.Replace(text, @"(?:(?:\r\n|\n|\r)\s*){2,}", System.Environment.NewLine);
        }
    }
}
