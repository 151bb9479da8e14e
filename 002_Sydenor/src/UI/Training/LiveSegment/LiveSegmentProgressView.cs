/*
 * Draws a rounded card for a live segment, with a progress bar in a dark upper area and the
 * segment name, elapsed time and distance in the lower strip. Callers push text and progress
 * through the setters, and Show and Hide fade the card's alpha. The showing and hiding flags let a
 * fade in one direction cancel the other and stop repeated animated calls from starting a second
 * animation.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using System;
using UnityEngine;

namespace Sydenor.UI.Training.LiveSegment {
    public class LiveSegmentProgressView : UIView {

        private const float DefaultWidth = 200;
        private const float DefaultHeight = 80;
        /// <summary>
        /// The foreground covers all but this bottom strip, so with the default height of 80 it is
        /// 40 tall and the labels share the remaining 40.
        /// </summary>
        private const float ForegroundBottomInset = 40;
        private const float HorizontalInset = 16;
        private const float ProgressBarInset = 4;

        private const float AlphaAnimationDuration = 0.5f;

        private UIView foregroundView;
        private UIView progressBarOutline;
        private UIView progressBar;
        private UILabel segmentNameLabel;
        private UILabel distanceLabel;
        private UILabel timeLabel;

        /// <summary>
        /// Kept clamped to 0..1 so the bar's width stays within the outline.
        /// </summary>
        private float progress;
        /// <summary>
        /// Only one of these two flags is set at a time, because Show clears hiding and Hide clears
        /// showing before starting their own animation.
        /// </summary>
        private bool showing;
        private bool hiding;

        protected override void Initialize() {
            base.Initialize();

            Size = new Vector2(DefaultWidth, DefaultHeight);

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(HorizontalInset);

            // This leaves HorizontalInset on each side: 200 - 32 = 168.
            float elementWidth = Width - 32;
            float elementHeight = 20;

            foregroundView = Create<UIView>(transform, nameof(foregroundView));
            foregroundView.SetCornerRadius(HorizontalInset);
            foregroundView.BackgroundColor = Colors.Black;

            progressBarOutline = Create<UIView>(foregroundView.transform, nameof(progressBarOutline));
            progressBarOutline.Height = HorizontalInset;
            progressBarOutline.Width = elementWidth;
            progressBarOutline.BackgroundColor = Color.clear;
            progressBarOutline.BorderWidth = 2;
            progressBarOutline.BorderColor = Colors.DarkGray;
            // A radius of float.MaxValue rounds the short sides fully, giving a pill shape.
            progressBarOutline.SetCornerRadius(float.MaxValue);

            progressBar = Create<UIView>(progressBarOutline.transform, nameof(progressBar));
            progressBar.Height = 8;
            progressBar.BackgroundColor = Colors.Strava;
            progressBar.SetCornerRadius(float.MaxValue);

            segmentNameLabel = Create<UILabel>(transform, nameof(segmentNameLabel));
            segmentNameLabel.Size = new Vector2(elementWidth, elementHeight);
            segmentNameLabel.Font = Fonts.WorkSansBold;
            segmentNameLabel.FontSize = 12;
            segmentNameLabel.Alignment = TextAnchor.MiddleLeft;
            segmentNameLabel.Color = Colors.White;
            segmentNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            segmentNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            distanceLabel = Create<UILabel>(transform, nameof(distanceLabel));
            distanceLabel.Size = new Vector2(elementWidth, elementHeight);
            distanceLabel.Font = Fonts.WorkSansBold;
            distanceLabel.FontSize = 12;
            distanceLabel.Alignment = TextAnchor.UpperRight;
            distanceLabel.Color = Colors.White;
            distanceLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            distanceLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            timeLabel = Create<UILabel>(transform, nameof(timeLabel));
            timeLabel.Size = new Vector2(elementWidth, elementHeight);
            timeLabel.Font = Fonts.WorkSansBold;
            timeLabel.FontSize = 12;
            timeLabel.Alignment = TextAnchor.UpperLeft;
            timeLabel.Color = Colors.White;
            timeLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            timeLabel.VerticalOverflow = VerticalWrapMode.Truncate;


        }

        public void SetName(string name) {
            segmentNameLabel.Text = name;
        }

        public void SetProgress(float value) {
            // Out-of-range input is clamped, so 1.3 fills the bar and -0.2 empties it. The width
            // is computed only here and not in LayoutChildren, so the bar changes only when a new
            // value is set.
            progress = Mathf.Clamp01(value);
            progressBar.Width = CalculateProgressBarWidth();
        }

        public void SetDistance(string distance) {
            distanceLabel.Text = distance;
        }

        public void SetTime(string time) {
            timeLabel.Text = time;
        }

        /// <summary>
        /// Completes at once if already fully visible. An animated call made while a show animation
        /// runs returns without ever invoking its own completed callback, so only the first caller
        /// is notified.
        /// </summary>
        public void Show(bool animated = false, Action completed = null) {
            if (hiding) {
                StopAlphaAnimation();
                hiding = false;
            }

            if (Alpha == 1) {
                showing = false;
                completed?.Invoke();
                return;
            }

            if (animated) {
                if (showing) {
                    return;
                }

                showing = true;

                // The fade time scales with the distance left to cover, so from an alpha of 0.4 it
                // takes (1 - 0.4) * 0.5 = 0.3 s.
                float duration = Mathf.Clamp01(1 - Alpha) * AlphaAnimationDuration;

                SetAlphaAnimated(
                    targetAlpha: 1,
                    duration: duration,
                    optCompletion: () => {
                        showing = false;
                        completed?.Invoke();
                    }
                );
            } else {
                // Any fade still running is stopped first so it cannot overwrite the alpha set
                // here.
                StopAlphaAnimation();
                Alpha = 1;
                showing = false;
                completed?.Invoke();
            }
        }

        /// <summary>
        /// Mirrors Show: it cancels a running show animation, completes at once when already
        /// transparent and ignores a repeated animated call while hiding.
        /// </summary>
        public void Hide(bool animated = false, Action completed = null) {
            if (showing) {
                StopAlphaAnimation();
                showing = false;
            }

            if (Alpha == 0) {
                hiding = false;
                completed?.Invoke();
                return;
            }

            if (animated) {
                if (hiding) {
                    return;
                }
                
                hiding = true;

                // For example, from an alpha of 0.6 the fade lasts 0.6 * 0.5 = 0.3 s.
                float duration = Mathf.Clamp01(Alpha) * AlphaAnimationDuration;
                
                SetAlphaAnimated(
                    targetAlpha: 0,
                    duration: duration,
                    optCompletion: () => {
                        hiding = false;
                        completed?.Invoke();
                    }
                );
            } else {
                StopAlphaAnimation();
                Alpha = 0;
                hiding = false;
                completed?.Invoke();
            }
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            foregroundView.Size = new Vector2(Width, Height - ForegroundBottomInset);
            foregroundView.Position = Vector2.zero;

            // Centres the outline within the foreground's own size, since the outline is a child
            // of the foreground.
            progressBarOutline.Center = foregroundView.Size / 2; 

            progressBar.Left = ProgressBarInset;
            progressBar.CenterY = progressBarOutline.Height / 2;

            // The time and distance labels overlap fully; time reads at the left and distance at
            // the right only because of their text alignment.
            timeLabel.Left = HorizontalInset;
            timeLabel.Bottom = Height;
            
            distanceLabel.Left = HorizontalInset;
            distanceLabel.Bottom = Height;

            segmentNameLabel.Left = HorizontalInset;
            // Places the name directly above the time and distance row.
            segmentNameLabel.Bottom = timeLabel.Top;


        }

        private float CalculateProgressBarWidth() {
            // The inset is removed from both ends, so with the outline at 168 a progress of 0.5
            // gives 0.5 * (168 - 8) = 80.
            return progress * (progressBarOutline.Width - ProgressBarInset * 2);
        }

    }
}
