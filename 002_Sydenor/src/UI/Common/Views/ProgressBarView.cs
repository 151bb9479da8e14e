/*
 * Draws a horizontal progress bar in one of two forms. It is either one segment filled to a
 * fraction, or a row of equal segments, each fully complete or empty. Both Set overloads reuse the
 * segment list, destroying surplus segments from the end, creating missing ones, then flagging a
 * relayout. LayoutChildren splits the width into equal segments separated by Spacing. Spacing is
 * 10 on bars wider than 600 and 4 otherwise, unless a custom value was assigned. The generic Set
 * lets subclasses supply their own segment type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Views.ProgressSegmentView;
using PeldaRia.UI;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Common.Views
{
    public class ProgressBarView : UIView
    {
        private readonly UnityEngine.Color colorComplete = Colors.Design3.NonContextual.ElectricIndigo.Default;
        private readonly UnityEngine.Color colorIncomplete = Colors.Design3.NonContextual.DeepIndigo.Default;
        protected virtual float DefaultHeight => 8f;
        private bool Large => Width > 600f;

        private float DefaultSpacing => Large ? 10 : 4;
        private readonly List<IProgressSegment> segments = new List<IProgressSegment>();

        /// <summary>
        /// Spacing can have custom value. If customSpacing has value - Spacing gets it, otherwise Spacing is calculated
        /// from job progress bar width.
        /// </summary>
        private float? customSpacing = null;
        public float Spacing
        {
            // DefaultSpacing is evaluated on every read, so crossing the 600 width threshold
            // changes spacing at the next layout.
            get => customSpacing ?? DefaultSpacing;
            set => customSpacing = value;
        }

        public void TrimHeight()
        {
            // Height becomes 8 unless a subclass overrides DefaultHeight.
            Height = DefaultHeight;
            NeedsLayoutChildren = true;
        }

        public void Set(float percent)
        {
            // Keeps only the first segment. A bar used in segmented mode therefore reuses segment
            // 0, of whatever type it was created as.
            while (segments.Count > 1)
            {
                var last = segments.Last();
                segments.Remove(last);
                Object.Destroy(((UIRect)last).gameObject);
            }

            if (segments.Count == 0)
            {
                segments.Add(CreateSegment<ProgressSegmentView.ProgressSegmentView>());
            }

            // Out-of-range input is clamped, so 1.3 becomes 1 and -0.2 becomes 0.
            segments[0].Value = UnityEngine.Mathf.Clamp01(percent);
            NeedsLayoutChildren = true;
        }

        public void Set(int totalCount, int completedCount)
        {
            Set<ProgressSegmentView.ProgressSegmentView>(totalCount, completedCount);
        }

        protected List<T> Set<T>(int totalCount, int completedCount)
            where T : UIRect, IProgressSegment
        {
            // An excess completed count is logged and capped, so every segment shows complete
            // instead of the call failing.
            if (completedCount > totalCount)
            {
                log.Error("Completed units count: {completed} is higher than total units count: {total}!", completedCount,
                    totalCount);
                completedCount = totalCount;
            }

            // Removing from the end keeps the remaining segments at their indexes. A total of zero
            // empties the bar.
            while (totalCount < segments.Count)
            {
                var last = segments.Last();
                segments.Remove(last);
                Object.Destroy(((UIRect)last).gameObject);
            }

            while (totalCount > segments.Count)
            {
                segments.Add(CreateSegment<T>());
            }

            // Completed segments come first. With 5 total and 2 completed, segments 0 and 1 get 1,
            // and segments 2 to 4 get 0.
            for (int i = 0; i < segments.Count; i++)
            {
                segments[i].Value = i < completedCount ? 1f : 0f;
            }

            NeedsLayoutChildren = true;
            // Segments of another type, left from calls with a different T, are filtered out of
            // the returned list but stay in the bar.
            return segments.OfType<T>().ToList();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (segments.Count == 0)
            {
                return;
            }

            // For example, width 400, 5 segments and spacing 4 give 16 of spacing and (400 - 16) /
            // 5 = 76.8 per segment. The segments then start at x = 0, 80.8, 161.6 and so on.
            float spacingSummary = Spacing * (segments.Count - 1);
            float singleSegmentWidth = (Width - spacingSummary) / segments.Count;
            float left = 0;

            foreach (var segment in segments.Cast<UIRect>())
            {
                segment.Size = new UnityEngine.Vector2(singleSegmentWidth, Height);
                segment.Position = new UnityEngine.Vector2(left, 0f);
                left += singleSegmentWidth + Spacing;
            }
        }

        private T CreateSegment<T>() where T : UIRect, IProgressSegment
        {
            // The name carries the segment's future index, e.g. segment_3 when three already
            // exist.
            T rect = Create<T>(transform, $"segment_{segments.Count}");
            rect.BarColorIncomplete = colorIncomplete;
            rect.BarColorComplete = colorComplete;
            return rect;
        }
    }
}
