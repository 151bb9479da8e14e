/*
 * Shows progress as a row of rounded bar segments: the first completedCount use the complete
 * colour and the rest the incomplete one. Set grows or shrinks the segment list to the total
 * count, keeping existing views. LayoutChildren splits the width evenly between the segments after
 * subtracting the gaps.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class TileSegmentsView : UIView
    {
        private Color colorComplete = Colors.Design3.NonContextual.ElectricIndigo.Default;
        private Color colorIncomplete = Colors.Design3.NonContextual.DeepIndigo.Default;

        protected List<UIView> segments = new List<UIView>();
        private float? customSpacing;

        private const float DefaultHeight = 8;
        /// <summary>
        /// Views wider than 600 use 8-unit gaps and others 4, unless Spacing was set explicitly.
        /// </summary>
        protected bool Large => Width > 600;
        private float DefaultSpacing => Large ? 8 : 4;
        public float Spacing
        {
            get => customSpacing ?? DefaultSpacing;
            set => customSpacing = value;
        }

        /// <summary>
        /// A corner radius of half the height gives fully rounded segment ends.
        /// </summary>
        private float SegmentCornerRadius => Height / 2;

        public void Set(int totalCount, int completedCount)
        {
            // New segments are appended and surplus ones destroyed from the end, so the remaining
            // views and their names stay in order.
            while (totalCount > segments.Count)
            {
                segments.Add(UIRect.Create<UIView>(transform, $"segment_{segments.Count}"));
            }

            while (totalCount < segments.Count)
            {
                var view = segments.Last();
                segments.Remove(view);
                Destroy(view.gameObject);
            }

            for (var i = 0; i < segments.Count; i++)
            {
                // A completedCount at or above the total marks every segment complete; zero or
                // below marks none.
                segments[i].BackgroundColor = i < completedCount ? colorComplete : colorIncomplete;
            }

            NeedsLayoutChildren = true;
        }
        
        public void Set(IReadOnlyList<ChallengeSegmentItem> challengeSegments)
        {
            var totalSegments = challengeSegments.Count;
            var finishedSegments = challengeSegments.Count(x => x.Finished);

            Set(totalSegments, finishedSegments);
        }

        public void TrimHeight()
        {
            Height = DefaultHeight;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With no segments there is nothing to place, and this also prevents the division by
            // zero below.
            if (segments.Count == 0)
            {
                return;
            }

            var spacesSize = Spacing * (segments.Count - 1);
            // E.g. Width 300 with 5 segments and spacing 4 leaves 284 for the segments, so each
            // gets 56.8.
            var segmentSize = (Width - spacesSize) / segments.Count;
            var segmentLeft = 0f;

            foreach (var segment in segments)
            {
                segment.CornerRadius = Vector4.one * SegmentCornerRadius;
                segment.Width = segmentSize;
                segment.Height = Height;
                segment.Top = 0;
                segment.Left = segmentLeft;
                segmentLeft += segmentSize + Spacing;
            }
        }
    }
}
