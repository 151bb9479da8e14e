/*
 * Shows a progress string on a coloured background with a small pointer image underneath. Set
 * updates the text and resizes through TrimSize, SetPointerOffset moves the pointer horizontally,
 * and LayoutChildren centres the label in the background and puts the pointer right under it.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Common.Workout;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Tiles.Backend.Other.CoinRewardTile;
using Sydenor.UI.Common.Factories;

namespace Sydenor.UI.GlobalChallenge.Tiles.Widgets
{
    public class ProgressPanelView : UIRect
    {
        const string PointerImagePath = "Images/Design3/GlobalChallenge/progress_pointer";

        UIImage labelBackground;
        UILabel progressLabel;
        UIImage pointer;

        protected override void Initialize()
        {
            base.Initialize();

            labelBackground = Create<UIImage>(transform);
            labelBackground.Color = Colors.Design3.NonContextual.JonquilYellow.Default;

            progressLabel = LabelFactory.Design3.Create(labelBackground.transform, "progressLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.OnColor);
            
            pointer = Create<UIImage>(transform);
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
            // A positive offset moves the pointer left of centre; a width of 100 with an offset of
            // 20 gives CenterX 30.
            pointer.CenterX = Width / 2 - offset;
            NeedsLayoutChildren = true;
        }

        public void TrimSize()
        {
            // The label gets a fixed height of 36 and its width fits the text. The background adds
            // 24 across and 8 down, and the panel adds the pointer's 12 in height, so an 80-wide
            // label gives a 104x44 background and a 104x56 panel.
            progressLabel.Height = 36f;
            progressLabel.TrimWidth();
            labelBackground.Size = progressLabel.Size + new Vector2(24, 8);
            Size = labelBackground.Size + new Vector2(0f, pointer.Height);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            progressLabel.Center = labelBackground.Size / 2;
            pointer.Top = labelBackground.Bottom;
        }
    }
}
