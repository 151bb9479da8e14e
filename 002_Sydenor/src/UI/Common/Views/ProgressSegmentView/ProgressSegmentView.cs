/*
 * Progress bar segment whose complete and incomplete colours map to the fill and bar backgrounds.
 * Each layout rounds the bar fully and gives the fill a corner radius of half its height.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Views.ProgressSegmentView
{
    public class ProgressSegmentView : UIProgressBar, IProgressSegment
    {
        public Color BarColorComplete
        {
            get { return FillView.BackgroundColor; }
            set { FillView.BackgroundColor = value; }
        }

        public Color BarColorIncomplete
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            SetCornerRadius(float.MaxValue);
            FillView.SetCornerRadius(Height / 2);
        }
    }
}
