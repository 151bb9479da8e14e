/*
 * A vertical stack of PerformanceValueView strips for power, heart rate and cadence. Each strip is
 * created, faded in and laid out the first time its attribute gets a value. The controller added
 * in Awake pushes the average and maximum values. They are shown as whole numbers and the strip is
 * resized to fit. LayoutChildren stacks the strips upward from the bottom in the fixed order heart
 * rate, power, cadence, whatever order they were created in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Training.Extensions;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{

    public class PerformanceValuesView : UIRect
    {
        private const float VerticalSpacing = 8;
        public PerformanceValuesViewController Controller { get; private set; }
        public Action ValueAdded;

        /// <summary>
        /// Width of the widest strip, or 0 when there are none.
        /// </summary>
        public float ActualWidth => valueViews.Values.Count == 0 ? 0 : valueViews.Values.Max(v => v.Width);

        private readonly Dictionary<SydenorAttribute, PerformanceValueView> valueViews = new Dictionary<SydenorAttribute, PerformanceValueView>();

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<PerformanceValuesViewController>();
        }

        #region Private methods
        /// <summary>
        /// A new strip starts fully transparent and animates its alpha to 1 with a 0.5 duration
        /// argument. A relayout and ValueAdded follow.
        /// </summary>
        private PerformanceValueView GetOrCreateValueView(SydenorAttribute attribute)
        {
            if (valueViews.ContainsKey(attribute))
                return valueViews[attribute];

            var performanceView = UIRect.Create<PerformanceValueView>(transform);
            performanceView.Alpha = 0;
            performanceView.SetAlphaAnimated(1, 0.5f);
            performanceView.SetAttribute(attribute);
            valueViews.Add(attribute, performanceView);
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
            ValueAdded?.Invoke();
            return performanceView;
        }
        #endregion

        public void UpdateValue(SydenorAttribute attribute, double avg, double max)
        {
            if (!ShowAttributeValue(attribute)) return;

            var valuesView = GetOrCreateValueView(attribute);
            if (valuesView == null) return;

            // "F0" rounds to no decimals, for example 187.6 becomes "188". TrimSize comes after
            // the text change so the width matches the new text.
            valuesView.UpdateValue(avg.ToString("F0"), max.ToString("F0"));
            valuesView.TrimSize();
        }

        /// <summary>
        /// Only power, heart rate and cadence get a strip.
        /// </summary>
        private bool ShowAttributeValue(SydenorAttribute attribute)
        {
            if (attribute is SydenorAttribute.Power or SydenorAttribute.HeartRate or SydenorAttribute.Cadence)
            {
                return true;
            }
            return false;
        }


        #region Override methods

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (valueViews.Count == 0) return;

            // Cursor for the next strip's bottom edge. Y grows downward, so each placed strip
            // moves the cursor to its Top minus 8. With a height of 200 and 36-high strips: heart
            // rate 164–200, power 120–156, cadence 76–112. Missing attributes leave no gap.
            var bottom = Height;

            float PositionView(PerformanceValueView v)
            {
                v.Left = 0;
                v.Bottom = bottom;
                return v.Top - VerticalSpacing;
            }

            if (valueViews.TryGetValue(SydenorAttribute.HeartRate, out var valueView))
                bottom = PositionView(valueView);

            if (valueViews.TryGetValue(SydenorAttribute.Power, out valueView))
                bottom = PositionView(valueView);

            if (valueViews.TryGetValue(SydenorAttribute.Cadence, out valueView))
                bottom = PositionView(valueView);

        }
        #endregion
    }
}
