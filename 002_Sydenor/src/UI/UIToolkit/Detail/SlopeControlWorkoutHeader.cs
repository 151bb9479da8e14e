/*
 * Shows the title, an optionally collapsed description and the coins-per-minute rate for a slope
 * control workout. Set fills the labels, and it shows the description box only when there is text.
 * A geometry callback and Set both schedule UpdateDescriptionElision. That method decides after
 * layout whether the text is elided, and in that case shows a "more" marker and makes the box
 * clickable to open the full text in a dialog.
 */
using System.Text.RegularExpressions;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Content.ControlWorkout;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class SlopeControlWorkoutHeader : DetailContainerScript
    {
        private readonly Label title;
        private readonly VisualElement descriptionBox;
        private readonly Label description;
        private readonly VisualElement descriptionMore;
        private readonly Label coins;

        public SlopeControlWorkoutHeader(VisualElement root, DetailPageHeaderContainer<SlopeControlWorkoutHeaderViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public SlopeControlWorkoutHeader(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageHeaderContainer<SlopeControlWorkoutHeaderViewModel>>(Set);
            this.title = root.AssertQ<Label>("Title");
            this.descriptionBox = root.AssertQ("Description");
            // The Text label is looked up from root, not from descriptionBox, while More is
            // searched inside the box.
            this.description = root.AssertQ<Label>("Text");
            this.descriptionMore = this.descriptionBox.AssertQ("More");

            var attributes = root.AssertQ("Attributes");
            this.coins = attributes.AssertQ("Coins").AssertQ<Label>();
            
            // The box is hidden until Set finds a description to show.
            this.descriptionBox.SetDisplay(false);
            // Any change to the label's layout re-checks whether the text is elided, for example
            // after a resize.
            this.description.RegisterCallback<GeometryChangedEvent>(
                _ => UpdateDescriptionElision());
        }

        private void Set(DetailPageHeaderContainer<SlopeControlWorkoutHeaderViewModel> container)
        {
            var data = container.Data;
            this.title.text = container.Data.Title.ToUpper();
            
            if (string.IsNullOrEmpty(data.Description))
            {
                descriptionBox.SetDisplay(false);
            }
            else
            {
                this.descriptionBox.SetDisplay(true);
                // Blank lines are collapsed for the compact label, while the dialog below receives
                // the unmodified description.
                this.description.text = RemoveLineSpaces(data.Description);
                
                descriptionBox.Clicked(() => ShowDescriptionDialog(data.Description), "showfulldescription");
                
                UpdateDescriptionElision();
            }

            // The coin rate comes from a static formatter and does not depend on the loaded data.
            var formatter = SlopeControlWorkoutFormatter.CoinsPerMinute;
            this.coins.text = formatter.GetFormattedValue();
        }

        private void ShowDescriptionDialog(string text)
        {
            Screens.ShowUitkDialog(new DescriptionDialog(text), true);
        }

        private void UpdateDescriptionElision()
        {
            // Relayout delayed to prevent infinite callback cycle
            this.description.schedule.Execute(() =>
             {
                 // Skipped while the label is detached from a panel or hidden. It also does
                 // nothing when the label is 20 or less tall, which leaves the earlier state of
                 // the marker and the box untouched.
                 if (this.description.panel is not null && this.description.GetDisplay())
                 {   
                     if (this.description.layout.height > 20)
                     {
                         // Only elided text makes the box focusable and pickable, so a fully
                         // visible description ignores taps.
                         if (this.description.isElided)
                         {
                             this.descriptionMore.SetDisplay(true);
                             this.descriptionBox.focusable = true;
                             this.descriptionBox.pickingMode = PickingMode.Position;
                         }
                         else
                         {
                             this.descriptionMore.SetDisplay(false);
                             this.descriptionBox.focusable = false;
                             this.descriptionBox.pickingMode = PickingMode.Ignore;
                         }
                     }
                 }
             }).ExecuteLater(0);
        }

        private static string RemoveLineSpaces(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            
            // Two or more line breaks, each followed by any whitespace, become a single
            // Environment.NewLine. So "a\n\n  \nb" turns into "a", a newline and "b", while a lone
            // "\n" stays as it is.
            return Regex.Replace(text, @"(?:(?:\r\n|\n|\r)\s*){2,}", Environment.NewLine);
        }
    }
}
