/*
 * Base view that shows an experience value as an icon, a numeric label and a radially filled
 * progress image. Subclasses supply sizes and font through the abstract properties and do the
 * layout. Initialize builds the three children. SetProgress then updates the label text, fill and
 * colour, and remembers the last value so it can detect increases.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Career
{
    public abstract class BaseTrainingExperienceView : UIView
    {
        private const string ExperienceIconPath = "Images/Workouts/experience";
        
        protected UILabel experienceLabel;

        protected UIImage iconView;

        protected UIImage progressBarImage;

        /// <summary>
        /// -1 marks that SetProgress has not run yet, so the first call never triggers icon
        /// rotation.
        /// </summary>
        protected int lastExperience = -1;

        protected abstract Vector2 IconViewSize { get; }

        protected abstract int ProgressBarDiameter { get; }

        protected abstract float ProgressBarThickness { get; }

        protected abstract Vector2 ExperienceLabelSize { get; }

        protected abstract TMP_FontAsset ExperienceLabelFont { get; }

        protected abstract int ExperienceLabelFontSize { get; }

        public bool AllowsIconAutoRotation { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            iconView = CreateIconView();
            experienceLabel = CreateExperienceLabel();
            progressBarImage = CreateProgressBarImage();
        }
        
        public virtual void SetProgress(int experience, float levelProgress, Color currentLevelColor)
        {
            // Rotation needs the flag set and a strictly higher value than the previous call. For
            // example, 120 after 100 rotates; 100 after 100, or any first call, does not.
            if (AllowsIconAutoRotation && lastExperience != -1 && experience > lastExperience)
            {
                RotateIcon();
            }
            
            lastExperience = experience;
            experienceLabel.Text = CareerHelper.FormatExperience(experience);
            // levelProgress becomes the radial fill fraction, from 0 (empty) to 1 (a full circle
            // starting at the right edge and running clockwise).
            progressBarImage.FillAmount = levelProgress;
            progressBarImage.Color = currentLevelColor;
        }

        public void RotateIcon()
        {
        }

        protected UIImage CreateIconView()
        {
            var icon = Create<UIImage>(transform, "iconView");

            icon.Size = IconViewSize;
            icon.Sprite = Resources.Load<Sprite>(ExperienceIconPath);
                
            return icon;
        }
        
        protected UILabel CreateExperienceLabel()
        {
            var label = LabelFactory.Create(transform, ExperienceLabelFontSize, ExperienceLabelFont);
            label.name = "experienceLabel";
            label.Size = ExperienceLabelSize;
            // Overflow lets the text draw past the label's width, which matters when a subclass
            // gives the label zero width.
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Alignment = TextAnchor.MiddleLeft;
            
            return label;
        }
        
        protected UIImage CreateProgressBarImage()
        {
            var diameter = ProgressBarDiameter;
            var thickness = ProgressBarThickness;
            
            var progressBarImage = Create<UIImage>(transform);

            progressBarImage.name = "progressBarImage";
            // Starts transparent and unfilled until SetProgress sets its colour and fill.
            progressBarImage.Color = Colors.Clear;
            progressBarImage.Size = new Vector2(diameter, diameter);
            // Each corner component passed to the sprite builder is half the diameter; for
            // example, diameter 71 gives 35.5.
            progressBarImage.Sprite = UIUtils.CreateSprite(diameter, diameter, Vector4.one * (diameter * 0.5f), thickness);
            progressBarImage.ImageType = Image.Type.Filled;
            progressBarImage.FillMethod = Image.FillMethod.Radial360;
            progressBarImage.FillOrigin = (int) Image.Origin360.Right;
            progressBarImage.FillClockwise = true;
            progressBarImage.FillAmount = 0f;

            return progressBarImage;
        }

        public float GetViewWidth()
        {
            // Only the label and icon widths are summed; the progress image's width is not
            // included.
            return experienceLabel.Size.x + iconView.Size.x;
        }
    }
}
