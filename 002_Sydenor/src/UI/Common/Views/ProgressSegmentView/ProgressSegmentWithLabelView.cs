/*
 * Progress bar with an optional completed-and-total label pair on its right. The labels exist only
 * after the first SetLabels call, and until then the bar fills the whole view. Once they exist,
 * each layout right-aligns the total label, puts the completed label to its left and narrows the
 * bar by both label widths plus a spacing.
 */
using System;
using System.Globalization;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using Sydenor.Backend.Translation;
using UnityEngine;

namespace Sydenor.UI.Common.Views.ProgressSegmentView
{
    public class ProgressSegmentWithLabelView : UIRect, IProgressSegment
    {
        /// <summary>
        /// Subtracted from the bar width on top of the label widths, leaving this gap between the
        /// bar's end and the labels.
        /// </summary>
        private const float ProgressTextSpacing = 16;

        private UIProgressBar barView;
        protected UILabel completedAmountLabel;
        protected UILabel totalAmountLabel;

        public float Value
        {
            get { return barView.Value; }
            set
            {
                barView.Value = value;
            }
        }

        public Color BarColorComplete
        {
            get { return barView.FillView.BackgroundColor; }
            set { barView.FillView.BackgroundColor = value; }
        }

        public Color BarColorIncomplete
        {
            get { return barView.BackgroundColor; }
            set { barView.BackgroundColor = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            barView = Create<UIProgressBar>(transform, "barView");
            barView.MaskChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            barView.Size = Size;
            barView.CenterY = Height / 2;
            if (completedAmountLabel != null && completedAmountLabel != null)
            {
                completedAmountLabel.CenterY = totalAmountLabel.CenterY = Height / 2;
                totalAmountLabel.CenterY = Height / 2;
                totalAmountLabel.Right = Width;
                completedAmountLabel.CenterY = Height / 2;
                completedAmountLabel.Right = totalAmountLabel.Left;
                // For example, a width of 500 with a 60 px total label and a 40 px completed label
                // leaves a bar of 500 − 116 = 384.
                barView.Width -= totalAmountLabel.Width + completedAmountLabel.Width + ProgressTextSpacing;
            }

            // Labels wider than the view would give a negative bar width, so it is clamped to
            // zero.
            if (barView.Width < 0)
            {
                barView.Width = 0;
            }

            barView.SetCornerRadius(float.MaxValue);
            barView.FillView.SetCornerRadius(Height / 2);
        }

        public void SetLabels(string total, string completed, string unit = null)
        {
            // Both labels are created together on the first call and reused afterwards.
            if (completedAmountLabel == null)
            {
                completedAmountLabel =
                    LabelFactory.Design3.Create(transform, "completedAmountLabel", LabelStyles.Text28Bold,
                        Colors.Design3.Text.Default, "0");
                completedAmountLabel.EnableWordWrapping = false;
                totalAmountLabel =
                    LabelFactory.Design3.Create(transform, "totalAmountLabel", LabelStyles.Text28Bold,
                        Colors.Design3.Text.Muted, "/0");
                totalAmountLabel.EnableWordWrapping = false;
            }

            var cultureInfo = CultureInfo.CreateSpecificCulture(I18n.Instance.Lang);
            completedAmountLabel.Text = completed.ToString(cultureInfo);
            var totalInt = total.ToString(cultureInfo);
            // Without a unit the total reads like "/12"; with unit "km" it reads " / 12 km".
            totalAmountLabel.Text = string.IsNullOrEmpty(unit) ? $"/{totalInt}" : $" / {totalInt} {unit}";
            // Labels are shrunk to their text so that layout subtracts their real widths.
            completedAmountLabel.TrimSize();
            totalAmountLabel.TrimSize();
        }

        private static string ToProgressString(double value, IFormatProvider culture)
        {
            return Math.Floor(value).ToString(culture);
        }
    }
}
