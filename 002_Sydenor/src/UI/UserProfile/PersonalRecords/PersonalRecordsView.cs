/*
 * Shows a table of personal records: a title, two column headers (all time and last 30 days), and
 * one row per record type, with a delimiter under the header and under each row. The view adds its
 * own PersonalRecordsViewController. That controller loads the data and calls Repopulate, which
 * appends a line per non-empty group, recomputes the height and notifies the parent. After
 * Initialize, the delimiters list holds one more entry than the lines list. With no lines, the
 * height is zero and the header parts are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.PersonalRecords
{
    public class PersonalRecordsView : UIView
    {
        private const string AllTimeHeaderIconPath = "Images/Icons/icon-medal-gold";
        private const string LastMonthHeaderIconPath = "Images/Icons/icon-medal-silver";

        private const float HeaderTextIndent = 54.0f;
        private const float HeaderBottomIndent = 48.0f;
        private const float LineHeight = 104.0f;

        private const float LeftInset = 24.0f;

        /// <summary>
        /// Invoked by CalculateHeight, so the parent can relayout after this view's height changes.
        /// </summary>
        public Action NeedsLayoutChildrenInParent;

        /// <summary>
        /// Entry 0 lies under the header, and entry i + 1 lies under row i.
        /// </summary>
        private readonly List<UIView> delimiters = new List<UIView>();
        private readonly List<(UILabel typeName, UILabel allTime, UILabel last30Days)> lines =
            new List<(UILabel, UILabel, UILabel)>();

        private PersonalRecordsViewController controller;

        private UILabel titleLabel;
        private UIView allTimeHeader;
        private UIView lastMonthHeader;

        protected override void Awake()
        {
            base.Awake();

            // The controller is added in Awake, so it exists before its own Start loads the data.
            controller = this.AddComponent<PersonalRecordsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: "titleLabel",
                style: LabelStyles.Uppercase24,
                color: Colors.Design3.Text.Default,
                text: I18n.Other.Get("userProfilePersonalRecordsTitle"));

            allTimeHeader = CreateHeader(
                text: I18n.Other.Get("userProfilePersonalRecordsAllTimeHeader").ToUpper(),
                icon: AllTimeHeaderIconPath,
                color: Colors.Workouts.Jonquil,
                goName: "allTimeHeader");

            lastMonthHeader = CreateHeader(
                text: I18n.Other.Get("userProfilePersonalRecordsLastMonthHeader").ToUpper(),
                icon: LastMonthHeaderIconPath,
                color: Colors.Workouts.White,
                goName: "lastMonthHeader");

            AddDelimiter();

            CalculateHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With no rows there is nothing to lay out, so the header and the first delimiter are
            // hidden.
            if (lines.Count == 0)
            {
                titleLabel.Active = false;
                allTimeHeader.Active = false;
                lastMonthHeader.Active = false;
                delimiters[0].Active = false;
                return;
            }

            titleLabel.Active = true;
            allTimeHeader.Active = true;
            lastMonthHeader.Active = true;
            delimiters[0].Active = true;

            // Takes the widest last-30-days label. Rows without that label count as 0.
            var maxValueWidth = lines.Count > 0 ? lines.Max(line => line.last30Days != null ? line.last30Days.Width : 0f) : 100f;

            // The last-month column reserves the widest value plus 74, but never less than 180.
            // For example, a value width of 120 reserves 194, while a width of 80 reserves 180.
            lastMonthHeader.Left = Width - Mathf.Max(maxValueWidth + HeaderTextIndent + 20f, 180f);
            // The all-time header is centred between the title's right edge and the last-month
            // header.
            allTimeHeader.CenterX = (titleLabel.Right + lastMonthHeader.Left) * 0.5f;
            lastMonthHeader.CenterY = allTimeHeader.CenterY = titleLabel.CenterY;

            delimiters.ForEach(delimiter =>
            {
                delimiter.Width = Width;
                delimiter.Left = 0.0f;
            });

            delimiters[0].Top = titleLabel.Bottom + HeaderBottomIndent;

            for (var i = 0; i < lines.Count; i++)
            {
                var (activityNameLabel, allTimeLabel, last30DaysLabel) = lines[i];
                // Each row starts 32 below the first delimiter plus 104 per earlier row. For
                // example, row 2 starts at delimiter top + 240.
                var top = delimiters[0].Top + 32f + LineHeight * i;

                activityNameLabel.Top = top;
                activityNameLabel.Left = LeftInset;

                allTimeLabel.Top = top;
                allTimeLabel.Left = allTimeHeader.Left + HeaderTextIndent;

                if (last30DaysLabel != null)
                {
                    last30DaysLabel.Top = top;
                    last30DaysLabel.Left = lastMonthHeader.Left + HeaderTextIndent;
                }

                // The delimiter under each row sits 32 below that row's name label.
                delimiters[i + 1].Top = activityNameLabel.Bottom + 32f;
            }
        }

        public void Repopulate()
        {
            if (controller.Data is null)
            {
                return;
            }

            // Each non-empty group becomes one line, in dictionary order. Existing lines are kept
            // and new ones appended.
            foreach (var (_, items) in controller.Data)
            {
                if (items is { Count: > 0 })
                {
                    lines.Add(CreateLine(items, controller.UnitSystem));
                }
            }

            CalculateHeight();
        }

        private (UILabel typeName, UILabel allTime, UILabel last30Days) CreateLine(
            [NotNull] IReadOnlyList<Backend.PersonalRecords.Model.PersonalRecordItem> items,
            global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            // Callers must pass a non-empty list. Null or empty input throws.
            if (items is null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (items.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(items));
            }

            var activityNameLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: null,
                style: LabelStyles.Text24Bold,
                color: Colors.Design3.Text.Muted,
                text: items[0].RootName);

            activityNameLabel.name = $"typeName_{items[0].Type}";

            // First throws if the group has no all-time item. A missing 30-day item yields a null
            // label instead.
            var allTimeValueLabel = CreateValueLabel(
                items.First(item => item is { Period: Backend.PersonalRecords.Model.PersonalRecordPeriod.AllTime }),
                unitSystem);

            var last30DaysValueLabel = CreateValueLabel(
                items.FirstOrDefault(item => item is { Period: Backend.PersonalRecords.Model.PersonalRecordPeriod.Days30 }),
                unitSystem);

            // Adds this row's delimiter, keeping the delimiters list one longer than the lines
            // list.
            AddDelimiter();

            return (activityNameLabel, allTimeValueLabel, last30DaysValueLabel);
        }

        private void CalculateHeight()
        {
            // The height is the title height plus 48 plus 104 per row. For example, a 30 title
            // with 3 rows gives 30 + 48 + 312 = 390.
            Height = lines.Count > 0
                ? titleLabel.Height + HeaderBottomIndent + (delimiters.Count - 1) * LineHeight
                : 0.0f;

            NeedsLayoutChildrenInParent?.Invoke();
        }

        private void AddDelimiter()
        {
            var delimiter = UIRect.Create<UIView>(transform, "delimiter");
            delimiter.BackgroundColor = Colors.Design3.Border.Secondary;
            delimiter.Height = 2f;

            delimiters.Add(delimiter);
        }

        private UIView CreateHeader(string text, string icon, Color color, string goName)
        {
            var header = UIRect.Create<UIView>(transform, goName);

            var label = LabelFactory.Design3.Create(header.transform, text, LabelStyles.Text20Bold, color, text);
            label.EnableWordWrapping = true;
            label.OverflowMode = TMPro.TextOverflowModes.Overflow;
            // The text is indented 54 to leave room for the icon. The 73-pixel icon at x −21.4
            // reaches past the header's left edge.
            label.Position = new Vector2(HeaderTextIndent, -1.0f);
            label.TrimSize();

            var iconImage = UIRect.Create<UIImage>(header.transform);
            iconImage.Sprite = Resources.Load<Sprite>(icon);
            iconImage.Size = Vector2.one * 73f;
            iconImage.Position = new Vector2(-21.4f, 0.0f);

            // The header width ends at the label's right edge, and its height is fixed at 50.
            header.Size = new Vector2(label.Right, 50.0f);
            return header;
        }

        [CanBeNull]
        private UILabel CreateValueLabel([CanBeNull] Backend.PersonalRecords.Model.PersonalRecordItem item, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            // A null item produces no label, and LayoutChildren skips null last-30-days labels.
            if (item is null)
            {
                return null;
            }

            return LabelFactory.Design3.Create(
                parent: transform,
                name: $"typeName_{item.RootName}",
                style: LabelStyles.Text24ExtraBold,
                color: Colors.Design3.Text.Default,
                text: Common.PersonalRecordsHelper.FormatQuantity(item.Value, item.Type, unitSystem));
        }
    }
}
