/*
 * Text variant of the detail card. Its content is a bold label that is left-aligned, vertically
 * centred, truncated and 30 high, and its footnote may use two lines.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutDetailLabelView : WorkoutDetailInfoView<string, UILabel>
    {
        protected override int ContentHeight => 30;
        
        protected override bool AllowTwoLineFootnote => true;

        protected override UILabel CreateContentView()
        {
            var view = LabelFactory.Design3.Create(transform, "content", LabelStyles.Text24Bold, Colors.Design3.Text.Default);
            view.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            view.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            view.OverflowMode = TMPro.TextOverflowModes.Truncate;
            return view;
        }

        public override void SetContent(string text)
        {
            this.content.Text = text;
        }

        /// <summary>
        /// The colour is set before the text. The one-argument SetContent never resets the colour,
        /// so it stays for later calls.
        /// </summary>
        public void SetContent(string text, Color color)
        {
            content.Color = color;
            SetContent(text);
        }
    }
}
