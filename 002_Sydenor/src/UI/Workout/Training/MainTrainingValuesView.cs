/*
 * Shows the rider's live main metrics as value cells that are built the first time a value arrives
 * for each attribute. The controller added in Awake pushes values through UpdateValue. UpdateValue
 * filters them with ShowAttributeValue, splits them into number and unit text, and hands them to a
 * cell from GetOrCreateValueView. Heart rate, power and cadence form a centered horizontal row.
 * Speed and distance form a vertical stack to the right of a thin separator, which is created with
 * the first right-hand cell. LayoutChildren places nothing until a power cell exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Extensions;
using Sydenor.Utils;
using Sydenor.UI.Workout.Training;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{

    public partial class MainTrainingValuesView : UIRect
    {
        public MainTrainingValuesViewController Controller { get; private set; }

        private const int ViewHeight = 112;
        private const int ViewWidth = 670;

        /// <summary>
        /// Left-hand cells keyed by attribute. An attribute lives in exactly one of the two
        /// dictionaries.
        /// </summary>
        private readonly Dictionary<UiSydenorAttribute, MainValueView> valueViews = new Dictionary<UiSydenorAttribute, MainValueView>();
        private readonly Dictionary<UiSydenorAttribute, MainValueView> rightValueViews = new Dictionary<UiSydenorAttribute, MainValueView>();
        /// <summary>
        /// Order handed to SortValues when laying out the left row, so positions do not depend on
        /// the order in which cells were created.
        /// </summary>
        private readonly UiSydenorAttribute[] valuesOrder = { UiSydenorAttribute.HeartRate, UiSydenorAttribute.Power, UiSydenorAttribute.Cadence };
        private readonly UiSydenorAttribute[] valuesRightOrder = { UiSydenorAttribute.Speed, UiSydenorAttribute.Distance };

        private UIView separator;

        public Action ValueViewAddedAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<MainTrainingValuesViewController>();
        }

        #region Private methods
        /// <summary>
        /// Returns an existing cell from either group. Otherwise it creates one under this
        /// transform, sets its icon and files it by group. Every creation relays out the whole view
        /// and then notifies ValueViewAddedAction subscribers.
        /// </summary>
        private MainValueView GetOrCreateValueView(UiSydenorAttribute attribute)
        {
            if (valueViews.TryGetValue(attribute, out MainValueView view)) return view;
            if (rightValueViews.TryGetValue(attribute, out MainValueView rightView)) return rightView;
            var valuesView = UIRect.Create<MainValueView>(transform);
            valuesView.SetAttribute(attribute);

            // Speed and distance make up the right-hand group and switch the cell to the Vertical
            // layout.
            if (attribute == UiSydenorAttribute.Speed || attribute == UiSydenorAttribute.Distance)
            {
                valuesView.Direction = MainValueView.ItemDirection.Vertical;
                rightValueViews.Add(attribute, valuesView);
            }
            else
            {
                valueViews.Add(attribute, valuesView);
            }


            // The separator is created once, when the first right-hand cell appears, and later
            // right-hand cells reuse it.
            if (separator == null && rightValueViews.Count == 1) CreateSeparator();

            LayoutChildren();
            valuesView.LayoutChildrenIfNeeded();
            ValueViewAddedAction?.Invoke();
            return valuesView;
        }

        private void CreateSeparator()
        {
            separator = UIRect.Create<UIView>(transform, "separator");
            separator.BackgroundColor = Colors.White;
            separator.Size = new Vector2(1, 88);
        }

        #endregion

        /// <summary>
        /// Only left-group cells can be highlighted. Speed, distance and attributes with no cell
        /// yet are ignored.
        /// </summary>
        public void HighlightAttribute(UiSydenorAttribute attribute, bool highlight)
        {
            if (!valueViews.ContainsKey(attribute)) return;
            valueViews[attribute].Highlight(highlight);
        }

        public void UpdateValue(UiSydenorAttribute attribute, double value, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            if (!ShowAttributeValue(attribute)) return;

            var valuesView = GetOrCreateValueView(attribute);
            if (valuesView == null) return;

            // FormatValue returns an empty array for attributes it does not handle. Otherwise
            // index 0 holds the number text and index 1 the unit.
            var valueParts = FormatValue(attribute, value, unitSystem);
            if (valueParts.Length == 0) return;
            var valueString = valueParts[0];
            var unitString = valueParts[1];

            // NaN keeps the formatted unit but replaces the number text with "N/A".
            if (double.IsNaN(value))
            {
                valueString = "N/A";
            }

            valuesView.UpdateValue(valueString, unitString.ToUpper());

        }

        /// <summary>
        /// Distance depends on the controller's ShowDistance. Any attribute not listed, such as
        /// Slope, is never shown.
        /// </summary>
        private bool ShowAttributeValue(UiSydenorAttribute attribute)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                case UiSydenorAttribute.HeartRate:
                case UiSydenorAttribute.Cadence:
                case UiSydenorAttribute.Speed:

                    return true;
                case UiSydenorAttribute.Distance:
                    return Controller.ShowDistance;
            }
            return false;
        }

        private string[] FormatValue(UiSydenorAttribute attribute, double value, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            var valueParts = new string[0];
            switch (attribute)
            {
                case UiSydenorAttribute.Power: valueParts = Units.FormatPowerParts(value); break;
                case UiSydenorAttribute.HeartRate: valueParts = Units.FormatHeartRateParts(value); break;
                case UiSydenorAttribute.Cadence: valueParts = Units.FormatCadenceParts(value); break;
                case UiSydenorAttribute.Speed: valueParts = Units.FormatSpeedParts(value, unitSystem); break;
                case UiSydenorAttribute.Distance: valueParts = Units.FormatDistanceParts(value, unitSystem); break;
            }
            return valueParts;
        }

        /// <summary>
        /// Resets to the fixed 670x112 footprint and schedules a relayout.
        /// </summary>
        public void TrimSize()
        {
            Size = new Vector2(ViewWidth, ViewHeight);
            NeedsLayoutChildren = true;
        }

        #region Override methods

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (valueViews.Count == 0) return;

            // Left cells are positioned only once a power cell exists, because its value height is
            // set unconditionally below.
            if (!valueViews.ContainsKey(UiSydenorAttribute.Power)) return;

            var values = SortValues(valueViews, valuesOrder);
            // Centers the left row, reserving 238 for the separator and the right group whenever a
            // right cell exists. For example, three 144-wide cells plus 238 give 670, so left is 0
            // when Width is 670. The sum uses widths from before the TrimSize calls in the loop.
            var width = values.Sum(view => view.Width);
            if (rightValueViews.Count > 0) width += 238;
            var left = (Width - width) * 0.5f;
            // Cells sit edge to edge, each starting at the previous cell's Right.
            values.ForEach(view =>
            {
                view.TrimSize();
                view.CenterY = Height * 0.5f;
                view.Left = left;
                left = view.Right;
            });

            // The power value text is 64 when one or three left cells exist and 56 when there are
            // two.
            valueViews[UiSydenorAttribute.Power].ValueHeight = valueViews.Count == 1 || valueViews.Count == 3 ? 64 : 56;

            if (rightValueViews.Count > 0)
            {
                var valuesRight = SortValues(rightValueViews, valuesRightOrder);
                // The separator sits 16 past the last left cell and is vertically centered.
                separator.Left = values.Last().Right + 16;
                separator.CenterY = Height * 0.5f;
                valuesRight.ForEach(view =>
                {
                    // Right-hand cells use 40-point value text, and their TrimSize fixes them at
                    // 182x67.
                    view.ValueHeight = 40;
                    view.TrimSize();
                });
                // Centers the right stack vertically. Two 67-high cells in a 112-high view give
                // top = (112 - 134) * 0.5 = -11, so they overflow slightly at both ends.
                var top = (Height - valuesRight.Sum(view => view.Height)) * 0.5f;
                valuesRight.ForEach(view =>
                {
                    // Each right cell starts 56 past the separator's right edge, and the next one
                    // starts at its Bottom.
                    view.Position = new Vector2(separator.Right + 16 + 40, top);
                    top = view.Bottom;
                });
            }
        }
        #endregion
    }
}
