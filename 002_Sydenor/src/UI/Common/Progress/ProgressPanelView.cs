/*
 * Callout label showing progress text on a yellow background, with a pointer image attached below
 * the background. Set replaces the text and resizes the panel to the label plus padding plus the
 * pointer's height. SetPointerOffset shifts the pointer horizontally from the panel's centre.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Common.Progress
{
    public class ProgressPanelView : UIRect
    {
        const string PointerImagePath = "Images/Design3/Common/Progress/progress_pointer";

        private UIImage labelBackground;
        private UILabel progressLabel;
        private UIImage pointer;

        protected override void Initialize()
        {
            base.Initialize();

            labelBackground = Create<UIImage>(transform);
            labelBackground.Color = Colors.Design3.NonContextual.JonquilYellow.Default;

            progressLabel = LabelFactory.Design3.Create(labelBackground.transform, "progressLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.OnColor);

            pointer = Create<UIImage>(transform, "ProgressPointer");
            pointer.Sprite = Resources.Load<Sprite>(PointerImagePath);
            pointer.Size = new Vector2(24, 12);
        }

        public void Set(string progress)
        {
            progressLabel.Text = progress;

            TrimSize();
        }

        public void SetPointerOffset(float offset)
        {
            // The offset is measured from the panel's centre, so Width 100 with offset 20 gives
            // CenterX 30. Because it reads the current Width, it belongs after Set or TrimSize.
            pointer.CenterX = Width / 2 - offset;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Example: a label trimmed to 80 wide gives a background of (104, 44). With the 12-high
        /// pointer, the panel becomes (104, 56).
        /// </summary>
        public void TrimSize()
        {
            progressLabel.Height = 36;
            progressLabel.TrimWidth();
            labelBackground.Size = progressLabel.Size + new Vector2(24, 8);
            Size = labelBackground.Size + new Vector2(0, pointer.Height);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The label is centred in the background, and the pointer's top meets the background's
            // bottom edge.
            progressLabel.Center = labelBackground.Size / 2f;
            pointer.Top = labelBackground.Bottom;
        }
    }
}
