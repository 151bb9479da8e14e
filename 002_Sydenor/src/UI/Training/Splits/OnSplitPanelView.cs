/*
 * Shows the panel for a split the main rider has just reached: a localized title with the split
 * name, the rider's name, an optional rank line and the rider's time. SplitPanelViewBase supplies
 * the size, corners, background and title, and this subclass adds three labels in Initialize,
 * fills them in Set and places them in LayoutChildren. Set relies on Initialize having created the
 * labels.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class OnSplitPanelView : SplitPanelViewBase
    {
        private UILabel riderNameLabel;
        private UILabel riderRankLabel;

        private UILabel riderTimeLabel;

        protected override void Initialize()
        {
            // Runs first so the panel size, background and title exist before the three labels are
            // added on the same transform.
            base.Initialize();

            riderNameLabel = LabelFactory.Create(transform, 28, FontTypeFace.Proportional);
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Size = new Vector2(169f, 33f);
            riderNameLabel.Alignment = TextAnchor.UpperLeft;
            riderNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            riderNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            riderRankLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            riderRankLabel.Color = Colors.White50;
            riderRankLabel.Size = new Vector2(169f, 23f);
            riderRankLabel.Alignment = TextAnchor.UpperLeft;
            riderRankLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            riderRankLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            riderTimeLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            riderTimeLabel.Color = Colors.White;
            riderTimeLabel.Size = new Vector2(177f, 67f);
            riderTimeLabel.Alignment = TextAnchor.MiddleRight;
        }

        public void Set(string splitName, string riderName, int riderRank, double riderTime)
        {
            SetSplitPanelTitle(I18n.Training.Get("splitSplitNamePanelTitle", splitName));
            riderNameLabel.Text = riderName;
            // A rank of zero or below hides the rank line, so rank 3 shows the localized rank text
            // while 0 shows nothing.
            if (riderRank > 0)
            {
                riderRankLabel.Active = true;
                riderRankLabel.Text = I18n.Training.Get("splitRiderRankLabel", riderRank);
            }
            else
            {
                riderRankLabel.Active = false;
            }

            // riderTime is in seconds and uses the same Style1 format that SplitResultView uses
            // for the leader's absolute time.
            riderTimeLabel.Text = TimeFormatter.Format(riderTime, TimeFormat.Style1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Name and rank share anchors and x offset 15, with the rank 30 units further down (57
            // against 27); the time label alone gets anchor values of 1.
            riderNameLabel.Layout(0f, 0f, 0f, 0f, 15f, 27f, 0f, 0f);
            riderRankLabel.Layout(0f, 0f, 0f, 0f, 15f, 57f, 0f, 0f);
            riderTimeLabel.Layout(1f, 0f, 1f, 0f, 0f, 22f, 11f, 0f);
        }

        /// <summary>
        /// The base calls this inside its own Initialize, before any label of this class exists.
        /// </summary>
        protected override Color SetBackgroundColor() => Colors.Blue;
    }
}
