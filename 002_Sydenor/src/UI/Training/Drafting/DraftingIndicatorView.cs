/*
 * In-ride panel that shows a drafting caption, a rating word with the power saving, and a black
 * bar where a moving rider icon trails a fixed one to show the drafting factor. Show and Hide fade
 * the alpha, and the showing and hiding flags let a fade in one direction cancel the other.
 * VisibilityChangedAction fires when a fade-in starts and when a fade-out ends. Callers pass the
 * drafting controller and display unit to SetDraftingValue on each update. That method moves the
 * back rider, picks a rating band, and recolors the value label. LayoutChildren places the bar,
 * gradient and riders along the track computed by GetX.
 */
using PeldaRia.Maths;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using System;
using UnityEngine;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;

namespace Sydenor.UI.Training.Drafting
{
  public class DraftingIndicatorView : UIView
  {
    public Action VisibilityChangedAction { get; set; }
    /// <summary>
    /// Counts as visible during a fade-in even while alpha is still 0, so the callback fired at the
    /// start of Show already sees true.
    /// </summary>
    public bool IsVisible => Alpha > 0 || showing;
    private UIView foregroundView;
    private UILabel draftingLabel;
    private UILabel draftingValueLabel;
    private UIImage frontRiderImage;
    private UIImage backRiderImage;
    private UIRawImage gradientImage;
    private readonly Vector2 defaultSize = new Vector2(200, 60);
    /// <summary>
    /// Only 40 of the panel's 60 height go to the bar, which leaves a 20-high strip for the two
    /// labels.
    /// </summary>
    private readonly Vector2 foregroundSize = new Vector2(200, 40);
    private readonly Vector2 riderImageSize = new Vector2(20, 18);
    private readonly Insets defaultInsets = new Insets(20, 0, 20, 0);
    private readonly Insets labelsInsets = new Insets(16, 0, 16, 0);
    /// <summary>
    /// Bands: factor below 0.2 is Poor, 0.2 up to 0.6 is Good, 0.6 up to 0.9 is Great, and 0.9 or
    /// more is Perfect.
    /// </summary>
    private const float DraftingFactorPoorThreshold = 0.2f;
    private const float DraftingFactorGoodThreshold = 0.6f;
    private const float DraftingFactorGreatThreshold = 0.9f;
    private const string RiderIconPath = "Images/Icons/icon-cyclist";
    private const string DraftingIndicatorGradientPath = "Images/Backgrounds/drafting-indicator-gradient";
    /// <summary>
    /// These texts are static and resolved once, when the class is first used, not per instance.
    /// </summary>
    private static readonly string DraftingLabelTextPoor = I18n.Get("InRideDraftingIndicatorPoorLabel");
    private static readonly string DraftingLabelTextGood = I18n.Get("InRideDraftingIndicatorGoodLabel");
    private static readonly string DraftingLabelTextGreat = I18n.Get("InRideDraftingIndicatorGreatLabel");
    private static readonly string DraftingLabelTextPerfect = I18n.Get("InRideDraftingIndicatorPerfectLabel");
    /// <summary>
    /// These colors are static but reassigned in every instance's Initialize.
    /// </summary>
    private static Color draftingLabelColorPoor;
    private static Color draftingLabelColorGood;
    private static Color draftingLabelColorGreat;
    private static Color draftingLabelColorPerfect;
    private const float AlphaAnimationDuration = 0.5f;
    private bool showing;
    private bool hiding;
    /// <summary>
    /// Starting at NotSet makes the first SetDraftingValue call always differ from the computed
    /// band, so text and color get filled.
    /// </summary>
    private DraftingIndicator draftingIndicator = DraftingIndicator.NotSet;
    private string draftingIndicatorText;
    private Color draftingIndicatorColor;

    protected override void Initialize()
    {
      base.Initialize();

      draftingLabelColorPoor = ColorUtils.FromHex("#76C5FF");
      draftingLabelColorGood = ColorUtils.FromHex("#30DBDB");
      draftingLabelColorGreat = ColorUtils.FromHex("#37EC95");
      draftingLabelColorPerfect = ColorUtils.FromHex("#76F23F");

      BackgroundColor = Colors.DarkGray;
      SetCornerRadius(16);

      draftingLabel = LabelFactory.Create(transform, I18n.Training.Get("draftingIndicatorLabel"), 12, Fonts.WorkSansBold);
      // The caption is 200-16=184 wide and 60-40=20 high, the strip above or below the bar.
      draftingLabel.Size = new Vector2(defaultSize.x - labelsInsets.left, defaultSize.y - foregroundSize.y);
      draftingLabel.name = "draftingLabel";
      draftingLabel.Alignment = TextAnchor.MiddleLeft;
      draftingLabel.Color = Colors.White;

      draftingValueLabel = LabelFactory.Create(transform, 12, Fonts.WorkSansBold);
      draftingValueLabel.Size = new Vector2(defaultSize.x - labelsInsets.right, defaultSize.y - foregroundSize.y);
      draftingValueLabel.name = "draftingValueLabel";
      draftingValueLabel.Color = Colors.White;

      draftingLabel.Text = I18n.Get("InRideDraftingLabel");
      draftingValueLabel.Alignment = TextAnchor.MiddleRight;

      foregroundView = Create<UIView>(transform);
      foregroundView.Size = foregroundSize;
      foregroundView.SetCornerRadius(16);
      foregroundView.BackgroundColor = Colors.Black;

      gradientImage = CreateGradientImage(foregroundView.transform);
      gradientImage.name = "gradientImage";
      frontRiderImage = CreateRiderImage(foregroundView.transform);
      frontRiderImage.name = "frontRiderImage";
      backRiderImage = CreateRiderImage(foregroundView.transform);
      backRiderImage.name = "backRiderImage";

      Size = defaultSize;
    }

    public void Show(bool animated = false)
    {
      // A running fade-out is stopped first, so the two animations never fight over alpha.
      if (hiding)
      {
        StopAlphaAnimation();
        hiding = false;
      }

      // If already fully opaque there is nothing to animate; the flag is cleared and no callback
      // fires.
      if (Alpha == 1)
      {
        showing = false;
        return;
      }

      if (animated)
      {
        // Repeated animated Show calls during a fade-in neither restart it nor fire the callback
        // again.
        if (!showing)
        {
          showing = true;
          // Duration scales with the remaining distance so the fade speed stays constant, e.g.
          // from alpha 0.4 it takes (1-0.4)*0.5 = 0.3 s.
          var animationDuration = (1 - Alpha) * AlphaAnimationDuration;
          SetAlphaAnimated(1, animationDuration, () => { showing = false; });
          VisibilityChangedAction?.Invoke();
        }
      }
      else
      {
        Alpha = 1;
        showing = false;
        VisibilityChangedAction?.Invoke();
      }
    }

    public void Hide(bool animated = false)
    {
      // A running fade-in is stopped before hiding.
      if (showing)
      {
        StopAlphaAnimation();
        showing = false;
      }

      if (Alpha == 0)
      {
        hiding = false;
        return;
      }

      if (animated)
      {
        if (!hiding)
        {
          hiding = true;
          // From alpha 0.4 the fade-out takes 0.4*0.5 = 0.2 s.
          var animationDuration = Alpha * AlphaAnimationDuration;
          SetAlphaAnimated(0, animationDuration, () =>
          {
            hiding = false;
            VisibilityChangedAction?.Invoke();
          });
        }
        // Returns whether or not a new fade started, so an ongoing fade-out is not cut short by
        // the immediate path below.
        return;
      }
      
      Alpha = 0;
      hiding = false;
      VisibilityChangedAction?.Invoke();
    }

    public void SetDraftingValue(Backend.Training.Physics.DraftingController draftingController, DraftingDisplayUnit displayUnit)
    {
      // The factor is scaled by 0.85, so a factor of 1 puts the back rider's right edge at 85% of
      // the track, short of the front rider. A NaN factor hides it and skips the text update
      // entirely.
      var visibleAreaFactor = (float)draftingController.Factor * 0.85f;
      backRiderImage.Hidden = float.IsNaN(visibleAreaFactor);
      if (backRiderImage.Hidden)
      {
        return;
      }

      backRiderImage.Right = GetX(visibleAreaFactor);

      DraftingIndicator newValue;
      // E.g. a factor of 0.5 is not below 0.2 but is below 0.6, so it rates Good.
      if (draftingController.Factor < DraftingFactorGoodThreshold)
      {
        newValue = draftingController.Factor < DraftingFactorPoorThreshold 
          ? DraftingIndicator.Poor 
          : DraftingIndicator.Good;
      }
      else
      {
        newValue = draftingController.Factor < DraftingFactorGreatThreshold
          ? DraftingIndicator.Great
          : DraftingIndicator.Perfect;
      }
      
      // Text and color are reassigned only when the band changes; the saving value below is
      // rebuilt on every call.
      if (draftingIndicator != newValue)
      {
        draftingIndicator = newValue;
        switch (draftingIndicator)
        {
          case DraftingIndicator.Poor:
            draftingIndicatorColor = draftingLabelColorPoor;
            draftingIndicatorText = DraftingLabelTextPoor;
            break;
          case DraftingIndicator.Good:
            draftingIndicatorColor = draftingLabelColorGood;
            draftingIndicatorText = DraftingLabelTextGood;
            break;
          case DraftingIndicator.Great:
            draftingIndicatorColor = draftingLabelColorGreat;
            draftingIndicatorText = DraftingLabelTextGreat;
            break;
          case DraftingIndicator.Perfect:
            draftingIndicatorColor = draftingLabelColorPerfect;
            draftingIndicatorText = DraftingLabelTextPerfect;
            break;
        }
      }

      // Percent is truncated by the int cast, e.g. 12.7 shows as "12 %"; Watt uses FormatPower.
      var savingLabelValues = displayUnit == DraftingDisplayUnit.Watt
        ? draftingController.PowerSaving.FormatPower()
        : $"{(int)draftingController.PowerPercentSaving} %";

      draftingValueLabel.Text = $"{draftingIndicatorText} {savingLabelValues}";
      draftingValueLabel.Color = draftingIndicatorColor;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      foregroundView.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 0, 0, 0);

      // Track ends: the front rider always sits at the right end, and the gradient spans the whole
      // track.
      var leftX = GetX(0.0f);
      var rightX = GetX(1.0f);

      frontRiderImage.Right = rightX;
      frontRiderImage.CenterY = foregroundView.Height / 2;
      // Both riders are centered vertically in the bar.
      backRiderImage.CenterY = foregroundView.Height / 2;

      gradientImage.Width = rightX - leftX;
      gradientImage.Left = leftX;
      gradientImage.CenterY = foregroundView.Height / 2;

      draftingLabel.Layout(0, 1, 0, 1, labelsInsets.left, 0, 0, 0);
      draftingValueLabel.Layout(1, 1, 1, 1, 0, 0, labelsInsets.right, 0);
    }

    /// <summary>
    /// Maps 0..1 linearly from the left inset plus one rider width to the width minus the right
    /// inset. With width 200 the range is 40 to 180, so 0.5 gives 110.
    /// </summary>
    private float GetX(float value)
    {
      var min = defaultInsets.left + riderImageSize.x;
      var max = Width - defaultInsets.right;

      return VTMath.Lerp(min, max, value);
    }

    private UIImage CreateRiderImage(Transform parent)
    {
      var riderImage = Create<UIImage>(parent);
      riderImage.Size = riderImageSize;
      riderImage.Sprite = Resources.Load<Sprite>(RiderIconPath);
      riderImage.Color = Colors.White;
      riderImage.Tinted = true;
      
      return riderImage;
    }
    
    private UIRawImage CreateGradientImage(Transform parent)
    {
      var gradientImage = Create<UIRawImage>(parent);
      // Only the height is set here; LayoutChildren sets the width to the track length.
      gradientImage.Height = riderImageSize.y;
      gradientImage.Texture = Resources.Load<Texture>(DraftingIndicatorGradientPath);

      return gradientImage;
    }

    private enum DraftingIndicator
    {
      NotSet,
      Poor,
      Good,
      Great,
      Perfect
    }
  }
}
