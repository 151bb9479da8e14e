/*
 * Creates pill-shaped progress bars 12 units high, with a faint track and a yellow fill. SetStyle
 * ignores null. It rounds the track, runs layout, and only then rounds the fill view.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Common.Factories
{
    public static class ProgressBarFactory
    {
        /// <summary>
        /// This is a mutable static field rather than a const, so assigning it changes the height
        /// of every bar created afterwards.
        /// </summary>
        public static float DefaultHeight = 12;

        public static UIProgressBar Create(Transform parent)
        {
            var progressBar = UIRect.Create<UIProgressBar>(parent, null);
            
            progressBar.Height = ProgressBarFactory.DefaultHeight;
            
            SetStyle(progressBar);
            
            return progressBar;
        }

        public static void SetStyle(UIProgressBar progressBar)
        {
            if (progressBar == null)
            {
                return;
            }
            
            progressBar.BackgroundColor = Colors.White20;
            progressBar.FillView.BackgroundColor = Colors.Yellow;
                
            progressBar.SetCornerRadius(float.MaxValue);
            
            // Layout is flagged and run immediately, before the fill view's corners are set.
            progressBar.NeedsLayoutChildren = true;
            progressBar.LayoutChildrenIfNeeded();
            
            progressBar.FillView.SetCornerRadius(float.MaxValue);
        }

    }
}
