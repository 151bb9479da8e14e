/*
 * Shows a black bar with a violet fill whose width tracks elapsed over max, a title on the left
 * and an "elapsed / max" distance label on the right. SetElapsedKm updates the text and the fill
 * width, then requests a layout pass, and LayoutChildren positions the children. SetPrefferedSize
 * resets the view to the bar's default size.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using Units = Sydenor.Backend.Utils.Units;
using Sydenor.Backend.Translation;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Training.Trial
{
    public class ReverseTrialIndicatorView : UIView
    {
        /// <summary>
        /// The fill area is 14 units narrower and 12 units shorter than the bar. With Left at 5, a
        /// full fill leaves a 9-unit margin on the right.
        /// </summary>
        protected readonly Vector2 defaultSize = new Vector2(377, 48);
        protected readonly Vector2 gradientSize = new Vector2(363, 36);
        
        protected UIView backgroundView;
        protected UIView elapsedView;
        protected UILabel elapsedKmLabel;

        protected UILabel titleLabel;
        
        protected override void Initialize()
        {
            base.Initialize();
            backgroundView = UIRect.Create<UIView>(transform, null);
            backgroundView.name = nameof(backgroundView);
            backgroundView.Size = defaultSize;
            backgroundView.BackgroundColor = Consts.Colors.Black;

            elapsedView = UIRect.Create<UIView>(backgroundView.transform, null);
            elapsedView.name = nameof(elapsedView);
            elapsedView.Size = gradientSize;
            elapsedView.BackgroundColor = Colors.Design3.NonContextual.ElectricViolet.Indicator;

            titleLabel =
                LabelFactory.Create(backgroundView.transform, I18n.Get("ReverseTrialFreeTier").ToUpper(), 16,
                                    Fonts.Workouts.FiraSansCondensed400);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            
            elapsedKmLabel =
                LabelFactory.Create(backgroundView.transform, "0 / 0 km", 16,
                                    Fonts.Workouts.FiraSansCondensed400);
            elapsedKmLabel.name = nameof(elapsedKmLabel);
            elapsedKmLabel.Alignment = TextAnchor.MiddleRight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundView.Position = Vector2.zero;

            elapsedView.Left = 5;
            elapsedView.CenterY = backgroundView.CenterY;

            elapsedKmLabel.TrimSize();
            elapsedKmLabel.CenterY = backgroundView.CenterY;
            // The right label is inset 24 units from the bar's right edge, matching the title's
            // 24-unit left inset.
            elapsedKmLabel.Right = backgroundView.Width - 24;
            // The title auto-sizes with a fixed size of 12 and wraps within 30% of the bar width,
            // which is about 113 units for the default 377.
            titleLabel.EnableWordWrapping = titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMin = titleLabel.FontSizeMax = 12;
            titleLabel.TrimSize(backgroundView.Width * 0.3f);
            titleLabel.CenterY = backgroundView.CenterY;
            titleLabel.Left = 24;
        }

        public void SetElapsedKm(int elapsed, int max, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            var elapsedSize = Units.FormatDistance(elapsed, unitSystem);
            var maxSize = Units.FormatDistance(max, unitSystem);
            elapsedKmLabel.Text = $"{elapsedSize} / {maxSize}";
            elapsedKmLabel.TrimSize();
            // A full fill is 263 units wide on mobile and 363 elsewhere. For example, elapsed 5 of
            // max 10 on desktop gives a fill 181.5 wide.
            var mobileoffset = global::PeldaRia.UI.Util.Platform.IsMobile ? 263 : gradientSize.x;
            var scale = elapsed / (float)max * mobileoffset;
            StretchView(scale);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The height stays at the gradient height and Left is reset to 5, so the fill grows from
        /// the left inset.
        /// </summary>
        public virtual void StretchView(float newSize)
        {
            elapsedView.Size = new Vector2(newSize, gradientSize.y);
            elapsedView.Left = 5;
        }
        
        public virtual void SetPrefferedSize()
        {
            Size = defaultSize;
        }
    }
}
