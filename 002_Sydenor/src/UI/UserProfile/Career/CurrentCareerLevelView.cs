/*
 * Shows one career level as a logo at the left, with the level name and level number on one line
 * and the date the level was reached below them. Set fills every child at once and requests
 * layout. LayoutChildren scales the font with the view width and narrows the name so the number
 * still fits to its right. The logo keeps the background color until its texture has loaded.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using System;
using UnityEngine;
using LT = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.UserProfile.Career
{
  public class CurrentCareerLevelView : UIView
  {
    public const int ReferenceWidth = 784;
    public const int ReferenceHeight = 240;

    private const int LogoSize = 160;
    private const int SideInset = 40;

    private UICachedRawImageView careerLevelImage;
    private UILabel careerLevelNameLabel;
    private UILabel careerLevelLabel;
    private UILabel careerInfoLabel;

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(ReferenceWidth, ReferenceHeight);
      BackgroundColor = Colors.Design3.Background.Canvas;

      careerLevelImage = UIRect.Create<UICachedRawImageView>(transform);
      careerLevelImage.name = "careerLevelImage";
      careerLevelImage.Size = new Vector2(LogoSize, LogoSize);
      careerLevelImage.Loaded = UpdateCareerLevelImageColor;
      UpdateCareerLevelImageColor();

      careerLevelNameLabel = LabelFactory.Design3.Create(transform, "careerLevelNameLabel", LabelStyles.Text56ExtraBoldUppercase, Colors.Design3.Text.Default);
      careerLevelNameLabel.Alignment = TextAnchor.MiddleLeft;
      careerLevelNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

      careerLevelLabel = LabelFactory.Design3.Create(transform, "careerLevelLabel", LabelStyles.Text56ExtraBoldUppercase, Colors.Design3.Text.Default);
      careerLevelLabel.Alignment = TextAnchor.MiddleCenter;

      careerInfoLabel = LabelFactory.Design3.Create(transform, "careerInfoLabel", LabelStyles.Text20Bold, Colors.Workouts.Light);
      careerInfoLabel.Alignment = TextAnchor.MiddleLeft;
      careerInfoLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
    }

    public void Set(string logoUrl, string levelName, int level, Color levelColor, DateTime? completionDateUtc)
    {
      careerLevelImage.Url = logoUrl;
      UpdateCareerLevelImageColor();
      careerLevelNameLabel.Text = levelName;
      careerLevelNameLabel.Color = levelColor;
      careerLevelLabel.Text = level.ToString();
      // A null completion date leaves the info line empty.
      if (completionDateUtc.HasValue)
      {
        var dateStr = CareerHelper.FormatDate(completionDateUtc.Value);
        careerInfoLabel.Text = string.Format(LT.Other.Get("careerLevelReachedOn"), dateStr);
      } else
      {
        careerInfoLabel.Text = "";
      }

      NeedsLayoutChildren = true;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      careerLevelImage.Left = SideInset;
      careerLevelImage.CenterY = Height / 2f;

      const int labelMaxFontSize = 56;
      const int referenceWidth = 784;
      const float sideMargin = 40f;
      const float spacing = 12f;

      // Font size follows the width between half and full size: a width of 784 or more gives 56,
      // and a width of 392 or less gives 28.
      var scale = Mathf.Clamp(Width / referenceWidth, 0.5f, 1);
      var size = (int)(scale * labelMaxFontSize);
      careerLevelLabel.FontSize = size;
      careerLevelNameLabel.FontSize = size;
      careerLevelLabel.TrimSize();

      float xPos = careerLevelImage.Right + sideMargin;
      // The name gets what remains after the left column (image right + 40), the right margin, the
      // level number and the gap. With the 160 logo at inset 40, xPos is 240, so at width 784 and
      // a 60-wide number this leaves 784 − 40 − 60 − 12 − 240 = 432.
      var availableWidth = Width - sideMargin - careerLevelLabel.Width - spacing - xPos;

      careerLevelNameLabel.TrimSize();

      // Only a name that is too wide is narrowed; the label wraps, so a long name takes more lines
      // rather than pushing the number off the view.
      if (careerLevelNameLabel.Width > availableWidth) {
        careerLevelNameLabel.TrimSize(availableWidth);
      }

      careerLevelNameLabel.Left = xPos;
      // At the 240 reference height this is 103.2, above the middle, which leaves room for the
      // info line beneath.
      careerLevelNameLabel.CenterY = 0.43f * Height;

      careerLevelLabel.Left = careerLevelNameLabel.Right + spacing;
      careerLevelLabel.CenterY = careerLevelNameLabel.CenterY;

      xPos = careerLevelNameLabel.Left;
      // The info text wraps at the right margin and starts at the same left edge as the name.
      careerInfoLabel.TrimSize(Width - sideMargin - xPos);
      careerInfoLabel.Left = xPos;
      careerInfoLabel.Top = careerLevelNameLabel.Bottom + 8;
    }

    private void UpdateCareerLevelImageColor()
    {
      if (careerLevelImage.IsLoaded)
      {
        careerLevelImage.Color = Color.white;
      }
      else
      {
        careerLevelImage.Texture = null;
        careerLevelImage.Color = BackgroundColor;
      }
    }
  }
}
