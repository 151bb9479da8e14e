/*
 * Draws a vertical axis for a graph: a line along the right edge, plus ticks and text labels whose
 * values run from zero at the bottom to HighValue at the top. Changing HighValue, ValueType or
 * OmitZero calls Redraw, and so does every geometry change. Redraw does nothing until the element
 * has layout. After that it adds the axis line once, and GenerateMarks deletes all earlier ticks
 * and labels and rebuilds them. FindMinSpan picks a step so that marks stay at least
 * LabelMinHeight pixels apart, and GenerateMarkPositions turns that step into values and pixel
 * offsets from the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend;
using Sydenor.Backend.User;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;
using BackendUnits = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.UIToolkit.Common.Graph
{
    /// <summary>
    /// Vertical ruler that displays a scale with marks and values along the vertical axis
    /// </summary>
    [UxmlElement]
    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public partial class VerticalGraphRuler : VisualElement
    {
        /// <summary>
        /// Value shown at the top edge. Setting the same value skips the redraw; any other value
        /// rebuilds all marks.
        /// </summary>
        [UxmlAttribute]
        public float HighValue {
            get => highValue;
            set {
                if (highValue == value)
                    return;
                highValue = value;
                Redraw();
            }
        } 
        
        /// <summary>
        /// Type of value to display on the ruler labels, supports SydenorAttribute: Power, Altitude, Cadence, HeartRate, TargetFtp
        /// </summary>
        [UxmlAttribute]
        [Tooltip("Type of value to display on the ruler labels, supports SydenorAttribute: Power, Altitude, Cadence, HeartRate, TargetFtp")]
        public SydenorAttribute ValueType {
            get => valueType;
            set {
                if (valueType == value)
                    return;
                valueType = value;
                Redraw();
            }
        }

        /// <summary>
        /// When true, the zero mark is dropped after the positions are computed, so the other marks
        /// keep their places.
        /// </summary>
        [UxmlAttribute]
        public bool OmitZero {
            get => omitZero;
            set {
                if (omitZero == value)
                    return;
                omitZero = value;
                Redraw();
            }
        }

        private float highValue = 100;
        private SydenorAttribute valueType = SydenorAttribute.Power;
        
        /// <summary>
        /// Minimum height of the label to determine the number of marks
        /// </summary>
        private const float LabelMinHeight = 60;
        
        /// <summary>
        /// Candidate distances between marks, in value units, as a 1-2-5 series. FindMinSpan takes
        /// the first one that leaves enough pixel room.
        /// </summary>
        private static readonly float[] markSpans = {
            1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000
        };

        public const string UssClassName = "vertical-graph-ruler";
        public const string LineClassName = "line";
        public const string VerticalLineClassName = "vertical-line";
        public const string TickLineClassName = "tick-line";
        public const string TickLabelClassName = "tick-label";

        private readonly UnitSystem unitSystem;
        private float lowValue;
        private bool omitZero;

        public VerticalGraphRuler()
        {
            AddToClassList(UssClassName);
            // Outside play mode the user profile is not queried, so unitSystem keeps its default.
            // A missing manager or user also leaves the default.
            if (Application.isPlaying)
            {
                var userProfileManager = IoC.Get<IUserProfileManager>();
                unitSystem = userProfileManager?.GetUser()?.UnitSystem ?? default;
            }

            // The Redraw call in the constructor returns early until layout exists, so this
            // callback draws the ruler once the size is known and again on every resize.
            RegisterCallback<GeometryChangedEvent>(_ => Redraw());
            Redraw();
        }

        private string FormatValue(float value)
        {
            // Only Altitude depends on the user's unit system. Any attribute not listed is printed
            // as a whole number.
            return ValueType switch
            {
                SydenorAttribute.Power => BackendUnits.FormatPower(value, UnitFormat.Style1),
                SydenorAttribute.Altitude => BackendUnits.FormatClimb(value, unitSystem),
                SydenorAttribute.Cadence => BackendUnits.FormatCadence(value),
                SydenorAttribute.HeartRate => BackendUnits.FormatHeartRate(value),
                SydenorAttribute.TargetFtp => BackendUnits.FormatFtp(value),
                _ => value.ToString("0")
            };
        }

        private void Redraw()
        {
            if (!this.IsLayouted())
                return;
            
            DrawMainLine();
            GenerateMarks();
        }

        private void DrawMainLine()
        {
            // The axis line is created once and reused across redraws, unlike the ticks and
            // labels.
            var existingMainLine = this.Q(className: VerticalLineClassName);
            if (existingMainLine != null)
                return;

            var line = new VisualElement
            {
                name = "HorizontalLine"
            };
            line.AddToClassList(VerticalLineClassName);
            line.AddToClassList(LineClassName);
            line.style.position = Position.Absolute;
            // Pinned to the right edge and stretched from top to bottom, so it follows the
            // element's height without being resized.
            line.style.right = line.style.bottom = line.style.top = 0;
            Add(line);
        }

        private void GenerateMarks()
        {
            var usableHeight = contentRect.height;
            var usableRange = highValue - lowValue;
            // Old ticks and labels are removed first so that repeated redraws do not stack copies.
            this.Query(className: TickLineClassName)
                .ToList()
                .ForEach(x => x.RemoveFromHierarchy());
            this.Query(className: TickLabelClassName)
                .ToList()
                .ForEach(x => x.RemoveFromHierarchy());
            
            var verticalLine = this.Q(className: VerticalLineClassName);
            
            // Value units per pixel; for example, HighValue 400 over 300 pixels gives about 1.33.
            var pixelRelativeDuration = usableRange / usableHeight;
            var markSpan = FindMinSpan(pixelRelativeDuration, (int)LabelMinHeight);
            var marks = GenerateMarkPositions(usableRange, (float)markSpan, pixelRelativeDuration, usableHeight);

            foreach (var mark in marks)
            {
                var tick = new VisualElement { name = "TickLine" };
                tick.AddToClassList(LineClassName);
                tick.AddToClassList(TickLineClassName);
                tick.style.position = Position.Absolute; // Weird placing workaround for Unity ui rendering system
                tick.style.right = 0;
                // The top mark is anchored to the top edge instead of its computed bottom offset,
                // keeping it flush with the top.
                if (mark == marks.Last())
                {
                    tick.style.top = 0;
                }
                else
                {
                    tick.style.bottom = mark.YMin;
                }
            
                Add(tick);

                var tickLabel = new Label { name = "TickLabel" };
                tickLabel.AddToClassList(TickLabelClassName);
                tickLabel.style.position = Position.Absolute;
                tickLabel.style.left = 0;
                tickLabel.style.height = LabelMinHeight;
                tickLabel.style.unityTextAlign = TextAnchor.MiddleLeft;
                // The label is LabelMinHeight tall with middle-aligned text, so shifting it down
                // by half its height centres the text on the tick.
                tickLabel.style.bottom = mark.YMin - LabelMinHeight/2;
                tickLabel.text = FormatValue(mark.Value);
                Add(tickLabel);
            }
        }
        

        private float GetSpanWidth(TimeSpan span, TimeSpan pixelDuration)
        {
            return (float)(span.TotalSeconds / pixelDuration.TotalSeconds);
        }

        private static float FindMinSpan(float pixelDuration, int reservedSpace)
        {
            foreach (var markSpan in markSpans)
            {
                // Span divided by value per pixel gives the gap in pixels. At 1.33 per pixel, 50
                // gives 37.5 px and is rejected, while 100 gives 75 px, which is above 60, so 100
                // is chosen. A zero range divides by zero to infinity, so the first span wins.
                if (markSpan / pixelDuration > reservedSpace)
                    return markSpan;
            }
            // If even the largest span is too dense, it is used anyway and the marks sit closer
            // than the reserved space.
            return markSpans[^1];
        }

        private float GetSpanHeight(float span, float pixelDistance)
        {
            return span / pixelDistance;
        }

        private List<(float Value, float YMin)> GenerateMarkPositions(float maxValue, float span, float pixelDistance, float usableHeight)
        {
            var markSpanHeight = GetSpanHeight(span, pixelDistance);
            var bottom = 0f;
            
            var ticks = new List<(float Value, float YMin)>();
                
            // Emits marks at 0, span, 2×span and so on up to maxValue, each one markSpanHeight
            // pixels above the previous. For 400 with span 100 at 75 px, values 0 to 400 land at
            // 0, 75, 150, 225 and 300.
            for (var value = 0f; value <= maxValue; value += span)
            {
                ticks.Add((value, bottom));
                bottom += markSpanHeight;
            }

            // When the range is not a multiple of the span, the last regular mark is replaced by
            // maxValue at the top. For example, 450 over 300 px uses span 100, so the run ends at
            // 400, and 400 is swapped for 450 at usableHeight - 1.
            if (ticks.Last().Value < maxValue)
            {
                ticks.RemoveAt(ticks.Count - 1);
                ticks.Add((maxValue, usableHeight-1));
            }

            // The zero mark is always first, so skipping one element removes it.
            if(omitZero)
                ticks = ticks.Skip(1).ToList();
            return ticks;
        }
    }
}
