/*
 * Workout-screen version of the experience view with fixed sizes: a 71-unit progress ring, a
 * 49-unit icon centred in it, and a 28-point label to the ring's right. The view's own size is set
 * to the ring's square, so the label lies outside its bounds.
 */
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Workout.Career
{
    public class WorkoutTrainingExperienceView : BaseTrainingExperienceView
    {
        private const float CoinSize = 49;
        
        private const int DefaultProgressBarDiameter = 71;
        
        private const float DefaultProgressBarThickness = 6;
        
        private const float LabelIndent = 8;

        protected override Vector2 IconViewSize => new Vector2(CoinSize, CoinSize);

        protected override int ProgressBarDiameter => DefaultProgressBarDiameter;

        protected override float ProgressBarThickness => DefaultProgressBarThickness;

        protected override Vector2 ExperienceLabelSize => new Vector2(0, 34);

        protected override TMPro.TMP_FontAsset ExperienceLabelFont => Fonts.Workouts.FiraSansCondensed800;

        protected override int ExperienceLabelFontSize => 28;

        protected override void Initialize()
        {
            base.Initialize();

            // A 71 by 71 square matching the ring, so the ring's centre lands on the view's
            // vertical centre.
            Size = Vector2.one * ProgressBarDiameter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            var carHalfHeight = Height * 0.5f;

            progressBarImage.Left = 0;
            progressBarImage.CenterY = carHalfHeight;
            
            // The label starts 8 units after the ring's right edge, at 79 from the left, with zero
            // width and overflowing text.
            experienceLabel.Left = progressBarImage.Right + LabelIndent;
            experienceLabel.CenterY = carHalfHeight;

            iconView.Center = progressBarImage.Center;
        }
    }
}
