/*
 * Square tile with a title at the top, an experience icon in the middle and a formatted experience
 * total at the bottom. Set only changes the text. Positions come from fixed insets in
 * LayoutChildren, so the layout does not depend on the length of the number.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using LT = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.UserProfile.Career
{
  public class LifetimeExperienceView : UIView
  {
    private const string ExperienceIconPath = "Images/Workouts/experience";
    
    public const int ReferenceSize = 240;
    private const int IconSize = 80;
    private const int SideInset = 24;

    private UILabel titleLabel;
    private UILabel experienceLabel;
    private UIImage iconView;

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(ReferenceSize, ReferenceSize);
      BackgroundColor = Colors.Design3.Background.Canvas;

      titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text20Bold, Colors.Workouts.Light, LT.Other.Get("lifetimeExperience"));
      titleLabel.Alignment = TextAnchor.MiddleCenter;

      experienceLabel = LabelFactory.Design3.Create(transform, "experienceLabel", LabelStyles.Text24Bold, Colors.Design3.NonContextual.Eucalyptus.Default, LT.Other.Get("lifetimeExperience"));
      experienceLabel.Alignment = TextAnchor.MiddleCenter;
      // Overflow lets a long formatted total extend past the label bounds instead of wrapping
      // inside its fixed 32-high box.
      experienceLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

      iconView = UIRect.Create<UIImage>(transform);
      iconView.name = "iconView";
      iconView.Sprite = Resources.Load<Sprite>(ExperienceIconPath);
      iconView.Size = new Vector2(IconSize, IconSize);
    }

    public void Set(int coins)
    {
      experienceLabel.Text = CareerHelper.FormatExperience(coins);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      titleLabel.TrimSize(Width - SideInset * 2);
      // The title sits 16 from the top and wraps within the 24 side insets.
      titleLabel.Position = new Vector2(SideInset, 16);

      iconView.Center = Size / 2;

      // At the 240 reference size the label is 192 wide, and its bottom sits 24 above the bottom
      // edge of the tile.
      experienceLabel.Size = new Vector2(Width - SideInset * 2, 32);
      experienceLabel.CenterX = Width / 2f;
      experienceLabel.Bottom = Height - 24;
    }
  }
}
