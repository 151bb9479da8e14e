/*
 * Draws a ruler under a workout graph: one baseline plus tick lines and labels for elapsed time in
 * seconds, or for distance in meters shown as metric or imperial by the user's unit system.
 * Setting Duration or DurationType, UXML initialization and every layout change all call Redraw,
 * which draws nothing until the content width is a normal number of at least 420 pixels. Redraw
 * adds the baseline once. The time or distance path then removes the previous ticks and labels,
 * picks the finest step from a fixed table whose on-screen width exceeds the label width, lays
 * marks out from zero and moves the final mark to the right edge. GetDurationStringAt uses the
 * same linear scale to turn a pixel offset into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class WorkoutGraphHorizontalRuler : VisualElement
    {
        /// <summary>
        /// Label widths in pixels. A step is accepted only if its width on screen exceeds this
        /// value, and each label box gets exactly this width, so centered labels a full step apart
        /// do not overlap.
        /// </summary>
        private const float LabelMinWidthTime = 110;
        private const float LabelMinWidthDistance = 140;

        public new class UxmlFactory : UxmlFactory<WorkoutGraphHorizontalRuler, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            /// <summary>
            /// The value is seconds when the type is Time and meters otherwise, which is how the
            /// rest of the class reads it.
            /// </summary>
            UxmlFloatAttributeDescription m_Duration = new()
            {
                name = "duration",
                defaultValue = 300,
            };

            UxmlEnumAttributeDescription<DurationContractType> m_DurationType = new()
            {
                name = "duration-type",
                defaultValue = DurationContractType.Time,
            };
            
            public override IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription => new UxmlChildElementDescription[]
            {
                // 자식 요소가 없음을 명시
            };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);

                var ruler = (WorkoutGraphHorizontalRuler)ve;
                // Assigning through the properties calls Redraw once for each changed value;
                // before layout, the width check in Redraw makes these calls return without
                // drawing.
                ruler.Duration = m_Duration.GetValueFromBag(bag, cc);
                ruler.DurationType = m_DurationType.GetValueFromBag(bag, cc);
            }
        }
        
        /// <summary>
        /// These class names are used both for USS styling and by the Query calls that find and
        /// remove earlier marks, so renaming one changes both.
        /// </summary>
        public const string UssClassName = "workout-graph-horizontal-ruler";
        public const string LineClassName = "line";
        public const string HorizontalLineClassName = "horizontal-line";
        public const string TickLineClassName = "time-tick-line";
        public const string TickLabelClassName = "time-label";
        
        /// <summary>
        /// Candidate time steps, largest first; the time FindMinSpan walks them in reverse, from
        /// one second upward, so the finest readable step wins.
        /// </summary>
        private static TimeSpan[] markTimeSpans = {
            TimeSpan.FromHours(1),
            TimeSpan.FromMinutes(30),
            TimeSpan.FromMinutes(10),
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(1),
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(5),
            TimeSpan.FromSeconds(1),
        };
        /// <summary>
        /// Metric candidate steps in meters, ascending, walked in order by the distance
        /// FindMinSpan.
        /// </summary>
        private static float[] markMetricDistanceSpans = {
            1,
            2,
            5,
            10,
            20,
            50,
            100,
            200,
            500,
            1000,
            2000,
            5000,
            10000,
            20000,
            50000,
            100000,
            200000,
        };
        /// <summary>
        /// Candidate steps in feet, ascending. Besides round foot values, they include fractions
        /// and multiples of a 5280 ft mile. This table also serves any unit system other than
        /// Metric.
        /// </summary>
        private static float[] markImperialDistanceSpans = {
            1,
            3,
            5,
            10,
            20,
            50,
            100,
            200,
            330, // 1/16 mi
            660, // 1/8 mi
            1320, // 1/4 mi
            2640, // 1/2 mi
            5280, // 1 mi
            10560, // 2 mi
            26400, // 5 mi
            52800, // 10 mi
            105600, // 20 mi
            264000, // 50 mi
            528000, // 100 mi
        };
        /// <summary>
        /// Seconds for Time, meters otherwise; the distance paths multiply by 3.28084 for English
        /// so they work in feet.
        /// </summary>
        private float duration;
        private DurationContractType durationType;
        /// <summary>
        /// Set only in the constructor and only while the application is playing; outside play mode
        /// it keeps the enum's default value.
        /// </summary>
        private UnitSystem unitSystem;

        public float Duration
        {
            get => duration;
            set
            {
                // Skipping an equal value avoids rebuilding every mark when the same value is
                // assigned again.
                if (duration == value)
                {
                    return;
                }
                duration = value;
                Redraw();
            }
        }
        
        public DurationContractType DurationType
        {
            get => durationType;
            set
            {
                if (durationType == value)
                {
                    return;
                }
                durationType = value;
                Redraw();
            }
        }

        /// <summary>
        /// Maps a pixel offset linearly onto 0..Duration and clamps it, so offsets past either edge
        /// give 0 or the full value. For example, width 600, Duration 300 s and x 150 give 75 s,
        /// shown as "01:15"; the hours form appears only from one hour up.
        /// </summary>
        public string GetDurationStringAt(float x)
        {
            float d = Mathf.Clamp(x / contentRect.width * Duration, 0, Duration);
            if (DurationType == DurationContractType.Time)
            {
                var span = TimeSpan.FromSeconds(d);
                return span.TotalHours >= 1 ? span.ToString(@"hh\:mm\:ss") : span.ToString(@"mm\:ss");
            }
            else
            {
                if (unitSystem == UnitSystem.English)
                {
                    // Converts meters to feet, the unit that FormatDistance expects for imperial
                    // output.
                    d *= 3.28084f;
                }
                return FormatDistance(d, unitSystem);
            }
        }
        
        public WorkoutGraphHorizontalRuler()
        {
            AddToClassList(UssClassName);

            if (Application.isPlaying)
            {
                // Falls back to Metric when there is no profile manager or no user.
                unitSystem = Caliburn.Micro.IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? UnitSystem.Metric;
            }
            
            // contentRect has its real width only after layout, so every geometry change,
            // including a resize, rebuilds the marks for the new width.
            RegisterCallback<GeometryChangedEvent>(_ =>
            {
                Redraw();
            });
            
            // Before the first layout the width is not yet a normal number, so this call normally
            // returns without drawing.
            Redraw();
        }

        private void Redraw()
        {
            float usableWidth = this.contentRect.width; // padding 을 제외한 실제 여백 없이 넓이만
            // float.IsNormal rejects zero, NaN and infinity. Returning here happens before the old
            // marks are removed, so whatever was drawn last stays visible.
            if (!float.IsNormal(usableWidth) || usableWidth < 420)
            {
                return;
            }

            DrawHorizontalLine();
            if (DurationType == DurationContractType.Time)
            {
                GenerateTimeMarks();
            }
            else
            {
                GenerateDistanceMarks();
            }
        }
        
        private void DrawHorizontalLine()
        {
            // The baseline is built once and never rebuilt. It is absolutely positioned with left
            // and right at 0, so it stretches with the element by itself.
            var line = this.Q<VisualElement>(className: HorizontalLineClassName);
            if (line != null)
            {
                return;
            }
            
            line = new VisualElement() { name = "HorizontalLine" };
            line.AddToClassList(LineClassName);
            line.AddToClassList(HorizontalLineClassName);
            line.style.position = Position.Absolute;
            line.style.left = line.style.right = line.style.top = 0;
            
            Add(line);
        }

        private void GenerateTimeMarks()
        {
            float usableWidth = this.contentRect.width; // padding 을 제외한 실제 여백 없이 넓이만
            var span = TimeSpan.FromSeconds(duration);
            
            // Remove existing marks
            this.Query<VisualElement>(className: TickLineClassName).ToList().ForEach(x => x.RemoveFromHierarchy());
            // Both ticks and labels are cleared first, because Redraw runs on every geometry
            // change and would otherwise stack duplicates.
            this.Query<VisualElement>(className: TickLabelClassName).ToList().ForEach(x => x.RemoveFromHierarchy());
            var horizontalLine = this.Q<VisualElement>(className: HorizontalLineClassName);
            
            // Calculate marks
            TimeSpan pixelDuration = span / contentRect.width;
            var minSpan = FindMinSpan(pixelDuration, (int)LabelMinWidthTime);
            // Continuing the example, the steps give marks at 0 and 300 s; because 300 is short of
            // 330, the 300 s mark is replaced by (330 s, 599 px).
            var markGenerated = GenerateMarkPositions(span, minSpan, pixelDuration, usableWidth);
            
            // Add Marks
            foreach (var (tsCurrent, pixelCurrent) in markGenerated)
            {
                var mark = new VisualElement() { name = "TickLine" };
                mark.AddToClassList(LineClassName);
                mark.AddToClassList(TickLineClassName);
                
                mark.style.position = Position.Absolute;
                mark.style.top = 0;
                // The final mark is found by comparing values with the last entry and is pinned
                // with right 0 instead of a left offset, so it sits on the right edge.
                if (tsCurrent == markGenerated.Last().Item1 && pixelCurrent == markGenerated.Last().Item2)
                {
                    mark.style.right = 0;
                }
                else 
                {
                    mark.style.left = pixelCurrent;
                }

                Add(mark);

                var label = new Label() { name = "TimeLabel" };
                label.AddToClassList(TickLabelClassName);
                label.style.position = Position.Absolute;
                label.style.bottom = 0;
                label.style.width = LabelMinWidthTime;

                // The first label is left-aligned from the left edge and the last is right-aligned
                // from the right edge, so neither spills out of the element; the others are
                // centered on their tick by shifting left half the label width.
                if (tsCurrent == markGenerated.First().Item1 && pixelCurrent == markGenerated.First().Item2)
                {
                    label.style.unityTextAlign = TextAnchor.LowerLeft;
                    label.style.left = 0;
                }
                else if (tsCurrent == markGenerated.Last().Item1 && pixelCurrent == markGenerated.Last().Item2)
                {
                    label.style.unityTextAlign = TextAnchor.LowerRight;
                    label.style.right = 0;
                }
                else
                {
                    label.style.unityTextAlign = TextAnchor.LowerCenter;
                    label.style.left = pixelCurrent - LabelMinWidthTime / 2;
                }

                // Always hh:mm:ss, unlike GetDurationStringAt, which drops the hours below one
                // hour.
                label.text = tsCurrent.ToString(@"hh\:mm\:ss");
                Add(label);
            }
        }
        
        private void GenerateDistanceMarks()
        {
            float usableWidth = this.contentRect.width; // padding 을 제외한 실제 여백 없이 넓이만
            float distance = duration;
            if (unitSystem == UnitSystem.English)
            {
                distance *= 3.28084f;
            }
            
            // Remove existing marks
            this.Query<VisualElement>(className: TickLineClassName).ToList().ForEach(x => x.RemoveFromHierarchy());
            this.Query<VisualElement>(className: TickLabelClassName).ToList().ForEach(x => x.RemoveFromHierarchy());
            var horizontalLine = this.Q<VisualElement>(className: HorizontalLineClassName);
            
            // Calculate marks
            float pixelDistance = distance / contentRect.width;
            var minSpan = FindMinSpan(pixelDistance, (int)LabelMinWidthDistance, unitSystem);
            // In that example the steps give 0, 2000 and 4000; since 4000 is short of 5000, the
            // last is replaced by (5000, 599), and the labels read "0 m", "2 km" and "5 km".
            var markGenerated = GenerateMarkPositions(distance, minSpan, pixelDistance, usableWidth);
            
            // Add Marks
            foreach (var (totalDistance, pixelCurrent) in markGenerated)
            {
                var mark = new VisualElement() { name = "TickLine" };
                mark.AddToClassList(LineClassName);
                mark.AddToClassList(TickLineClassName);
                
                mark.style.position = Position.Absolute;
                mark.style.top = 0;
                if (totalDistance == markGenerated.Last().Item1 && pixelCurrent == markGenerated.Last().Item2)
                {
                    mark.style.right = 0;
                }
                else 
                {
                    mark.style.left = pixelCurrent;
                }

                Add(mark);

                var label = new Label() { name = "DistanceLabel" };
                label.AddToClassList(TickLabelClassName);
                label.style.position = Position.Absolute;
                label.style.bottom = 0;
                label.style.width = LabelMinWidthDistance;
                
                if (totalDistance == markGenerated.First().Item1 && pixelCurrent == markGenerated.First().Item2)
                {
                    label.style.unityTextAlign = TextAnchor.LowerLeft;
                    label.style.left = 0;
                }
                else if (totalDistance == markGenerated.Last().Item1 && pixelCurrent == markGenerated.Last().Item2)
                {
                    label.style.unityTextAlign = TextAnchor.LowerRight;
                    label.style.right = 0;
                }
                else
                {
                    label.style.unityTextAlign = TextAnchor.LowerCenter;
                    label.style.left = pixelCurrent - LabelMinWidthDistance / 2;
                }

                label.text = FormatDistance(totalDistance, unitSystem);
                Add(label);
            }
        }

        /// <summary>
        /// Walks the steps from one second upward and returns the first whose pixel width exceeds
        /// reservedSpace. If even one hour is too narrow, one hour is returned anyway, and marks
        /// may then sit closer than a label width.
        /// </summary>
        private static TimeSpan FindMinSpan(TimeSpan pixelDistance, int reservedSpace)
        {
            var sortedTimeSpans = markTimeSpans.Reverse().ToArray();
            foreach (var span in sortedTimeSpans)
            {
                if ((float)(span.TotalSeconds / pixelDistance.TotalSeconds) > reservedSpace)
                {
                    return span;
                }
            }

            return markTimeSpans[0];
        }

        /// <summary>
        /// Width of one step in pixels, for example 300 s / 0.55 s per pixel ≈ 545 px.
        /// </summary>
        private float GetSpanWidth(TimeSpan span, TimeSpan pixelDuration)
        {
            return (float)(span.TotalSeconds / pixelDuration.TotalSeconds);
        }
        
        /// <summary>
        /// Same selection on an ascending table; when no step is wide enough, the largest step is
        /// returned.
        /// </summary>
        private static float FindMinSpan(float pixelDuration, int reservedSpace, UnitSystem unitSystem)
        {
            var distanceSpans = unitSystem switch
            {
                UnitSystem.Metric => markMetricDistanceSpans,
                UnitSystem.English => markImperialDistanceSpans,
                _ => markImperialDistanceSpans,
            };
            
            foreach (var span in distanceSpans)
            {
                if ((float)(span / pixelDuration) > reservedSpace)
                {
                    return span;
                }
            }

            return distanceSpans.Last();
        }
        
        private float GetSpanWidth(float span, float pixelDistance)
        {
            return span / pixelDistance;
        }
        
        /// <summary>
        /// Steps from zero by span, adding a mark for every value up to and including the end, with
        /// the pixel position advanced in step. If the steps do not land exactly on the end, the
        /// last step mark is replaced, not followed, by the end value at usableWidth - 1. That
        /// keeps an end label, but it can sit closer than one step to its neighbour.
        /// </summary>
        private List<(TimeSpan, float)> GenerateMarkPositions(TimeSpan timeDuration, TimeSpan span, TimeSpan pixelDuration, float usableWidth)
        {
            var result = new List<(TimeSpan, float)>();
            var spanWidth = GetSpanWidth(span, pixelDuration);
            
            var tsCurrent = TimeSpan.Zero;
            var pixelCurrent = 0f;
            while (tsCurrent <= timeDuration)
            {
                result.Add((tsCurrent, pixelCurrent));
                
                tsCurrent += span;
                pixelCurrent += spanWidth;
            }

            if (result.Last().Item1 < timeDuration)
            {
                result.RemoveAt(result.Count - 1);
                result.Add((timeDuration, usableWidth - 1));
            }
            
            return result;
        }
        
        /// <summary>
        /// Same layout in distance units. Distances accumulate in float, and the drawing loops find
        /// the first and last marks by exact equality with the tuples stored here.
        /// </summary>
        private List<(float, float)> GenerateMarkPositions(float totalDistance, float span, float pixelDistance, float usableWidth)
        {
            var result = new List<(float, float)>();
            var spanWidth = GetSpanWidth(span, pixelDistance);
            
            var distanceCurrent = 0f;
            var pixelCurrent = 0f;
            while (distanceCurrent <= totalDistance)
            {
                result.Add((distanceCurrent, pixelCurrent));
                
                distanceCurrent += span;
                pixelCurrent += spanWidth;
            }

            if (result.Last().Item1 < totalDistance)
            {
                result.RemoveAt(result.Count - 1);
                result.Add((totalDistance, usableWidth - 1));
            }
            
            return result;
        }
        
        /// <summary>
        /// Metric values above 501 show as kilometres with up to two decimals, for example 1320
        /// gives "1.32 km", and otherwise as whole meters. Any other system is read as feet: above
        /// 661 shows miles, for example 1320 gives "0.25 mi", and otherwise whole feet.
        /// </summary>
        private static string FormatDistance(float distance, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                {
                    return distance > 501 ? $"{distance / 1000.0f:0.##} km" : $"{distance:0} m";
                }
                default:
                {
                    //feet
                    return distance > 661 ? $"{distance / 5280.0f:0.##} mi" : $"{distance:0} ft";
                }
            }
        }
    }
}
