/*
 * Shows a profile card with the current and next career level images, their experience values, a
 * progress bar between them and a line stating how much experience remains. Initialize builds the
 * child views once. Callers then push data through the Set methods, which mark layout dirty so
 * LayoutChildren repositions everything at fixed offsets from the card edges. Each level image
 * keeps a background tint until its texture loads, then UpdateCachedRawImageColor switches it to
 * white, or dimmed white for the next level. SetLastMainLevelMode hides all the next-level
 * elements when no further level exists.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using System;
using UnityEngine;
using LT = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.UserProfile.Career
{
  public class CareerView : UIView
  {
    private const float ReferenceWidth = 976f;
    private const float ReferenceHeight = 348f;
    
    private UILabel titleLabel;
    private UICachedRawImageView currentLevelImage;
    private ExperienceView currentLevelExperienceView;
    private UICachedRawImageView nextLevelImage;
    private ExperienceView nextLevelExperienceView;
    private CareerProgressView careerProgressView;
    private UILabel experienceToNextLevelLabel;

    public SimpleButton DetailsButton { get; private set; }
    /// <summary>
    /// Read when the details button is clicked, not when the button is built, so it can be assigned
    /// or replaced at any time after Initialize; null makes the click do nothing.
    /// </summary>
    public Action CareerDetailAction { get; set; }

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(ReferenceWidth, ReferenceHeight);
      BackgroundColor = Colors.Design3.Background.Canvas;

      titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, LT.Other.Get("profileCareer"));
      
      DetailsButton = ButtonFactory.Design3.Create(transform, "DetailsButton", ButtonStyles.Secondary.Medium, LT.Other.Get("profileBoxShowMoreButton"), null, true, () => {
        CareerDetailAction?.Invoke();
      }, null);

      currentLevelImage = CreateLevelImage();
      currentLevelImage.name = "currentLevelImage";
      // The Loaded callback reapplies the tint when a download finishes, and the direct call below
      // sets the not-yet-loaded look right away.
      currentLevelImage.Loaded = () => {
        UpdateCachedRawImageColor(currentLevelImage);
      };
      UpdateCachedRawImageColor(currentLevelImage);
      currentLevelExperienceView = CreateCareerLevelExperienceView();
      currentLevelExperienceView.name = "currentLevelExperienceView";

      nextLevelImage = CreateLevelImage();
      nextLevelImage.name = "nextLevelImage";
      nextLevelImage.Loaded = () => {
        UpdateCachedRawImageColor(nextLevelImage);
      };
      UpdateCachedRawImageColor(nextLevelImage);
      nextLevelExperienceView = CreateCareerLevelExperienceView();
      nextLevelExperienceView.name = "nextLevelExperienceView";

      careerProgressView = UIRect.Create<CareerProgressView>(transform);
      careerProgressView.name = "careerProgressView";

      experienceToNextLevelLabel = LabelFactory.Design3.Create(transform, "experienceToNextLevelLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
      experienceToNextLevelLabel.RichText = true;
    }

    public void SetExperienceToNextLevel(int experienceToNextLevel)
    {
      // Zero or negative remaining experience clears the label instead of showing a count.
      if(experienceToNextLevel > 0)
      {
        experienceToNextLevelLabel.Text = string.Format(LT.Other.Get("experienceToNextLevel"), experienceToNextLevel);
      } else {
        experienceToNextLevelLabel.Text = string.Empty;
      }

      // The text length changes the label width, so the label is resized and layout is requested
      // to recenter it under the progress bar.
      experienceToNextLevelLabel.TrimSize();
      NeedsLayoutChildren = true;
    }
    
    public void SetCurrentMainLevelImage(string url)
    {
      currentLevelImage.Url = url;
      UpdateCachedRawImageColor(currentLevelImage);
    }
    
    public void SetCurrentMainLevelExperience(int experience)
    {
      currentLevelExperienceView.Set(experience);
      NeedsLayoutChildren = true;
    }

    public void SetNextMainLevelImage(string url)
    {
      nextLevelImage.Url = url;
      UpdateCachedRawImageColor(nextLevelImage);
    }

    public void SetNextMainLevelExperience(int experience)
    {
      nextLevelExperienceView.Set(experience);
      NeedsLayoutChildren = true;
    }

    public void SetCareerProgress(float progress)
    {
      careerProgressView.SetValue(progress);
    }

    public void SetLastMainLevelMode(bool lastLevel)
    {
      // At the last level there is nothing further to reach, so the progress bar, the
      // remaining-experience text and the next-level image and experience are hidden together;
      // passing false shows them again.
      experienceToNextLevelLabel.Hidden = lastLevel;
      nextLevelImage.Hidden = lastLevel;
      nextLevelExperienceView.Hidden = lastLevel;
      careerProgressView.Hidden = lastLevel;
    }

    private UICachedRawImageView CreateLevelImage()
    {
      var levelImage = UIRect.Create<UICachedRawImageView>(transform);
      levelImage.Size = new Vector2(120f, 120f);
      return levelImage;
    }

    private ExperienceView CreateCareerLevelExperienceView()
    {
      var experienceView = UIRect.Create<ExperienceView>(transform);
      experienceView.SetStyle(PointsViewBase.StyleType.Normal);
      experienceView.SetIconLocation(PointsViewBase.IconLocation.Left);
      return experienceView;
    }

    private void UpdateCachedRawImageColor(UICachedRawImageView image)
    {
      // Loaded images are drawn white, and the next-level image gets alpha 0.48. An unloaded image
      // has its texture cleared and takes the card background color, so it shows as an empty area.
      // The check compares references, so only the nextLevelImage field is dimmed.
      if (image.IsLoaded)
      {
        var color = Color.white;
        if(image == nextLevelImage)
        {
          color.a = 0.48f;
        }
        
        image.Color = color;
      }
      else
      {
        image.Texture = null;
        image.Color = BackgroundColor;
      }
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      DetailsButton.Right = Width - 32f;
      DetailsButton.Top = 24f;
      
      titleLabel.TrimSize();
      titleLabel.CenterY = DetailsButton.CenterY;
      titleLabel.Left = 32f;
      
      currentLevelImage.Left = 64f;
      currentLevelImage.Top = 120f;

      nextLevelImage.Right = Width - 64f;
      nextLevelImage.Top = currentLevelImage.Top;

      currentLevelExperienceView.TrimSize();
      currentLevelExperienceView.CenterX = currentLevelImage.CenterX;
      currentLevelExperienceView.Bottom = Height - 44f;

      nextLevelExperienceView.TrimSize();
      nextLevelExperienceView.CenterX = nextLevelImage.CenterX;
      nextLevelExperienceView.Bottom = Height - 44f;

      careerProgressView.Height = 16f;
      // Fills the gap between the two images, leaving 64 on each side. At the 976 reference width
      // the current image spans 64–184 and the next spans 792–912, giving 792 − 184 − 128 = 480,
      // centered at 488.
      careerProgressView.Width = nextLevelImage.Left - currentLevelImage.Right - 128f;
      careerProgressView.CenterX = Width / 2f;
      careerProgressView.CenterY = currentLevelImage.CenterY;

      experienceToNextLevelLabel.CenterX = careerProgressView.CenterX;
      experienceToNextLevelLabel.Top = careerProgressView.Bottom + 48f;
    }
  }
}
