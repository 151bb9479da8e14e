/*
 * Common shell for the split panels: a fixed 368 by 95 rounded panel with a centered title strip
 * 22 units tall, whose background colour each subclass picks through SetBackgroundColor.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public abstract class SplitPanelViewBase : UIView
    {
        private const int width = 368;
        private const int height = 95;
        private const int titleHeight = 22;

        private UILabel panelTitle;

        /// <summary>
        /// Called once from Initialize, so an override cannot use subclass fields set after
        /// base.Initialize.
        /// </summary>
        protected abstract Color SetBackgroundColor();

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, height);
            SetCornerRadius(16f);

            BackgroundColor = SetBackgroundColor();

            panelTitle = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            panelTitle.Color = Colors.White;
            panelTitle.Size = new Vector2(width, titleHeight);
            panelTitle.Alignment = TextAnchor.LowerCenter;
        }

        protected void SetSplitPanelTitle(string title)
        {
            panelTitle.Text = title;
        }
    }
}
