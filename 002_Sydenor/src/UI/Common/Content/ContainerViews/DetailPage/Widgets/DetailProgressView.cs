/*
 * A rounded bar that shows progress as a filled bar, a check icon and "completed / total" labels
 * on the right. SetProgress throws when completed exceeds total, while Set logs and clamps
 * instead. Both show the icon, update the bar and fill the labels. The labels are created lazily
 * on the first SetLabels call. LayoutChildren right-aligns the labels, puts the icon before them
 * and gives the bar whatever width remains.
 */
using System;
using System.Globalization;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using UnityEngine;

using Colors = Sydenor.UI.Common.Consts.Colors;
using Fonts = Sydenor.UI.Common.Consts.Fonts;
using Math = System.Math;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    /// <summary>
    ///     A progress view which represents progress using a progress bar and completed / total values
    /// </summary>
    public class DetailProgressView : UIView
    {
        private const float IconSize = 32;
        private const float Inset = 40;
        private const float IconTextSpacing = 16;
        private const float ProgressTextSpacing = 48;
        private const float ProgressHeight = 16;
        private const float ProgressSpacing = 10;


        private const float DefaultHeight = 82;

        protected ProgressBarView ProgressBarView;

        protected UILabel completedAmountLabel;

        protected UILabel totalAmountLabel;

        /// <summary>
        /// Called once from Initialize. Overriding it lets a subclass supply a different bar, which
        /// Initialize then sizes.
        /// </summary>
        protected virtual ProgressBarView CreateProgressView(string goName)
        {
            return UIRect.Create<ProgressBarView>(transform, goName);
        }

        /// <summary>
        /// Created in Initialize and made visible by SetProgress or Set.
        /// </summary>
        public UIImage Icon { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Height = DefaultHeight;

            ProgressBarView = CreateProgressView("ProgressBarView");
            ProgressBarView.Height = ProgressHeight;
            ProgressBarView.Spacing = ProgressSpacing;

            Icon = UIRect.Create<UIImage>(transform, "Icon");
            Icon.Size = new Vector2(IconSize, IconSize);
            Icon.Sprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-yes-circle");

            BackgroundColor = Colors.Design3.Background.Canvas;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        ///     Sets the progress given total and completed counts
        /// </summary>
        public void SetProgress(int total, int completed)
        {
            // Throws when completed exceeds total; total 0 with completed 0 shows an empty bar.
            if (completed > total)
            {
                throw new ArgumentOutOfRangeException("completed");
            }

            Icon.Active = true;
            // The fill is the completed fraction, for example 3 of 4 gives 0.75.
            ProgressBarView.Set(total == 0 ? 0f : (float)completed / total);

            // Both ints convert to double, so this call uses the SetLabels overload that floors
            // the values and requests layout.
            SetLabels(total, completed);
        }

        /// <summary>
        ///     Sets the progress using integers
        /// </summary>
        public void Set(int total, int completed)
        {
            if (completed > total)
            {
                log.Error("Completed units count: {completed} is higher than total units count: {total}!", completed,
                          total);
                // Clamps instead of throwing, so 12 completed of 10 displays as 10/10.
                completed = total;
            }

            ShowIcon();
            // Passes the raw counts on to the bar's own overload.
            ProgressBarView.Set(total, completed);
            SetLabels(total, completed);
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Half the smaller side gives fully rounded ends. At the default height of 82 the
            // radius is 41.
            CornerRadius = Vector4.one * (Mathf.Min(Width, Height) / 2);

            // Example: in an 800-wide view the bar starts at 720. Labels 30 and 60 wide subtract
            // 138, leaving 582, and an active 32 icon with its 16 spacing leaves 534.
            float progressWidth = Width - Inset * 2;

            if (completedAmountLabel != null && completedAmountLabel != null)
            {
                totalAmountLabel.TrimSize();
                completedAmountLabel.TrimSize();

                totalAmountLabel.CenterY = Height / 2;
                // The total label sits against the right inset with the completed label directly
                // to its left, so the pair reads as "completed/total".
                totalAmountLabel.Right = Width - Inset;

                completedAmountLabel.CenterY = Height / 2;
                completedAmountLabel.Right = totalAmountLabel.Left;

                progressWidth -= totalAmountLabel.Width + completedAmountLabel.Width + ProgressTextSpacing;

                if (Icon != null && Icon.Active)
                {
                    Icon.Right = completedAmountLabel.Left - IconTextSpacing;
                    Icon.CenterY = Height / 2;

                    progressWidth -= Icon.Width + IconTextSpacing;
                }
            }

            // Labels wider than the view would make the width negative, so it is floored at zero.
            if (progressWidth < 0)
            {
                progressWidth = 0;
            }

            ProgressBarView.Width = progressWidth;
            // Height is reset to 16 on each pass, matching ProgressHeight.
            ProgressBarView.Height = 16;
            ProgressBarView.Left = Inset;
            ProgressBarView.CenterY = Height / 2;
        }

        /// <summary>
        /// The string overload sets the texts as given. Unlike the numeric overload, it neither
        /// trims the labels nor flags layout.
        /// </summary>
        public void SetLabels(string total, string completed, string unit = null)
        {
            if (completedAmountLabel == null)
                InitializeLabels();

            // The culture is taken from the current I18n language on every call.
            CultureInfo culture = CultureInfo.CreateSpecificCulture(I18n.Instance.Lang);
            completedAmountLabel.Text = completed.ToString(culture);

            string totalAmount = total.ToString(culture);

            // With no unit the total reads "/10". With the unit "km" it reads " / 10 km".
            totalAmountLabel.Text = string.IsNullOrEmpty(unit) ? $"/{totalAmount}" : $" / {totalAmount} {unit}";
        }
        protected void SetLabels(double total, double completed, string unit = null)
        {
            if (completedAmountLabel == null)
            {
                InitializeLabels();
            }

            CultureInfo culture = CultureInfo.CreateSpecificCulture(I18n.Instance.Lang);
            completedAmountLabel.Text = ToProgressString(completed, culture);

            string totalAmount = ToProgressString(total, culture);

            totalAmountLabel.Text = string.IsNullOrEmpty(unit) ? $"/{totalAmount}" : $" / {totalAmount} {unit}";
            completedAmountLabel.TrimSize();
            totalAmountLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Word wrapping is off so each amount stays on one line and TrimSize measures a
        /// single-line width.
        /// </summary>
        private void InitializeLabels()
        {
            completedAmountLabel = LabelFactory.Design3.Create(transform, "completedAmountLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Default, "0");
            completedAmountLabel.EnableWordWrapping = false;

            totalAmountLabel = LabelFactory.Design3.Create(transform, "totalAmountLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Muted, "/0");
            totalAmountLabel.EnableWordWrapping = false;
        }

        /// <summary>
        /// Creates the icon if it does not exist yet, then sets its visibility.
        /// </summary>
        protected void ShowIcon(bool show = true)
        {
            if (Icon == null & show)
            {
                Icon = UIRect.Create<UIImage>(transform, "Icon");
                Icon.Size = new Vector2(IconSize, IconSize);
                Icon.Sprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-yes-circle");
            }

            Icon.Active = show;
        }
        /// <summary>
        /// Rounds toward negative infinity, so 12.7 shows as 12. Formatting uses the culture passed
        /// in.
        /// </summary>
        private static string ToProgressString(double value, IFormatProvider culture)
        {
            return Math.Floor(value).ToString(culture);
        }
    }
}
