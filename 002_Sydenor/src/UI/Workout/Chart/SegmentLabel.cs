/*
 * Draws a one-row caption for a single workout segment: the zone name coloured by zone, the
 * primary target, an optional secondary value with its icon, and the duration. Initialize creates
 * the four child labels once, and Set refills them for each segment from a new
 * WorkoutSegmentFormatter. Set then forces LayoutChildren, which places the labels left to right
 * with 16-unit gaps and sets Width to end at the duration label. A static dictionary is shared by
 * every instance and gains one icon per secondary type the first time that type is shown.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Content;
using UnityEngine;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Chart
{
    public class SegmentLabel : UIRect
    {
        /// <summary>
        /// Used for the label's own height, every child's height and the height of the secondary
        /// icon.
        /// </summary>
        private const float FixedHeight = 24;
        private UILabel zoneLabel;
        private UIImageLabel primaryValueLabel;
        private UIImageLabel secondaryValueLabel;
        private UIImageLabel durationLabel;

        /// <summary>
        /// Static, so entries outlive any single label and are shared across instances.
        /// </summary>
        private static readonly Dictionary<SegmentType, Sprite> SecondaryValueIconCache = new();

        protected override void Initialize()
        {
            base.Initialize();
            LayoutChildrenMode = LayoutChildrenModeType.Height;

            Height = FixedHeight;

            // The default formatter only builds the labels and their icon slots; the values shown
            // come from the per-segment formatter created in Set.
            var formatter = WorkoutSegmentFormatter.Default;

            zoneLabel = LabelFactory.Design3.Create(transform, "zoneLabel",
                LabelStyles.Text20ExtraBoldUpper, Consts.Colors.Design3.Text.Muted);
            // Must be on because Set writes <color=#...> tags into the zone text.
            zoneLabel.RichText = true;
            primaryValueLabel = formatter.PrimaryToPower.CreateImageLabel(transform,
                LabelStyles.Text20BoldUpper, Consts.Colors.Design3.Text.Muted, 16);
            secondaryValueLabel = formatter.Secondary.CreateImageLabel(transform,
                LabelStyles.Text20BoldUpper, Consts.Colors.Design3.Text.Muted, 16);
            durationLabel = formatter.Duration.CreateImageLabel(transform,
                LabelStyles.Text20BoldUpper, Consts.Colors.Design3.Text.Muted, 16);
        }

        public void Set(WorkoutSegment segment, bool isDistance, int ftp, float weight)
        {
            var segmentZone = string.Empty;
            var primaryValue = string.Empty;

            var formatter = new WorkoutSegmentFormatter(segment, ftp, weight);

            ApiBaseFormatter primaryFormatter;

            // A ramp shows the zone at its start value and the zone at its end value, each in its
            // own colour, and a value range in the primary label.
            if (segment.IntervalType == IntervalType.Ramp)
            {
                var startSegmentZone = FtpZoneInfo.GetSegmentZone(
                    segment.PrimaryStartValue, ftp, weight, segment.PrimaryType);
                // The zone colour is written as a '#'-prefixed hex string so it can be used in a
                // rich-text color tag.
                var startSegmentColor = $"#{ColorUtils.ToHexRGBA(startSegmentZone.Color)}";
                var endSegmentZone = FtpZoneInfo.GetSegmentZone(segment.PrimaryEndValue, ftp, weight, segment.PrimaryType);
                var endSegmentColor = $"#{ColorUtils.ToHexRGBA(endSegmentZone.Color)}";

                segmentZone = $"<color={startSegmentColor}>{startSegmentZone.Name}</color>-<color={endSegmentColor}>{endSegmentZone.Name}";

                // Falls back to an empty string so the label text is not null when the range
                // formatter returns null.
                primaryValue = formatter.PrimaryRangeToPower.GetFormattedValue() ?? "";
                // Both flags are reset here because the free-ride branch hides this label, and the
                // same instance is reused for the next segment.
                primaryValueLabel.Active = true;
                primaryValueLabel.Hidden = false;
            }
            else if (segment.IntervalType == IntervalType.FreeRide)
            {
                segmentZone = I18n.Get("FreeRideSegmentLabel");

                // The label is hidden but its Active flag is left unchanged, and LayoutChildren
                // tests only Active, so an active hidden label still pushes the later labels right
                // by its trimmed width.
                primaryValueLabel.Hidden = true;
            }
            else
            {
                var segmentZoneInfo = FtpZoneInfo.GetSegmentZone(segment.PrimaryValue, ftp, weight, segment.PrimaryType);
                var segmentColor = $"#{ColorUtils.ToHexRGBA(segmentZoneInfo.Color)}";
                segmentZone = $"<color={segmentColor}>{segmentZoneInfo.Name}</color>";
                primaryValue = formatter.PrimaryToPower.GetFormattedValue();
                primaryValueLabel.Active = true;
                primaryValueLabel.Hidden = false;
            }

            zoneLabel.Text = segmentZone;
            zoneLabel.TrimWidth();

            primaryValueLabel.Text = primaryValue;
            primaryValueLabel.TrimSize();

            // Without a secondary type the label is deactivated, so LayoutChildren skips its slot
            // and places the duration directly after the primary value.
            if (segment.SecondaryType != SegmentType.None)
            {
                secondaryValueLabel.Text = formatter.Secondary.GetFormattedValue();
                secondaryValueLabel.TrimSize();

                secondaryValueLabel.Active = true;

                UpdateSecondaryValueIcon(formatter);
            }
            else
            {
                secondaryValueLabel.Active = false;
            }


            primaryFormatter = formatter.Duration;

            durationLabel.Text = formatter.Duration.GetFormattedValue();
            // The duration icon is recreated from this segment's formatter on every call.
            durationLabel.Image.Sprite = primaryFormatter.CreateSprite();
            durationLabel.TrimSize();

            // Applied after the Trim calls, so all four children end up exactly FixedHeight tall
            // whatever size the trims produced.
            zoneLabel.Height =
                primaryValueLabel.Height =
                    durationLabel.Height =
                        secondaryValueLabel.Height = FixedHeight;

            // Layout runs immediately so Width is correct before the caller centres this label
            // over its segment.
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // For example, if the zone label ends at 80, primary starts at 96; if primary ends at
            // 150, secondary starts at 166. If secondary is inactive, duration starts at 166
            // instead, and Width becomes duration's right edge.
            primaryValueLabel.Left = zoneLabel.Right + 16;
            var cumulativeRight = primaryValueLabel.Active
                ? primaryValueLabel.Right
                : zoneLabel.Right;

            secondaryValueLabel.Left = cumulativeRight + 16;
            cumulativeRight = secondaryValueLabel.Active
                ? secondaryValueLabel.Right
                : cumulativeRight;

            durationLabel.Left = cumulativeRight + 16;
            Width = durationLabel.Right;
        }

        /// <summary>
        /// Sets the secondary icon and scales it to FixedHeight while keeping its aspect ratio; a
        /// 32x16 native sprite becomes 48x24.
        /// </summary>
        private void UpdateSecondaryValueIcon(WorkoutSegmentFormatter formatter)
        {
            if (!SecondaryValueIconCache.ContainsKey(formatter.Segment.SecondaryType))
            {
                SecondaryValueIconCache.Add(formatter.Segment.SecondaryType, formatter.Secondary.CreateSprite());
            }

            secondaryValueLabel.Sprite = formatter.Secondary.CreateSprite();
            secondaryValueLabel.Image.Size = new Vector2(
                secondaryValueLabel.Image.NativeSize.x * (FixedHeight / secondaryValueLabel.Image.NativeSize.y),
                FixedHeight);
        }
    }
}
