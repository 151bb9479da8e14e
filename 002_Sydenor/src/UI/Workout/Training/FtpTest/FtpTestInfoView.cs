/*
 * Shows a pill-shaped FTP test banner with a colored circle, an icon, a title, a text and a value
 * label, restyled for each content type. UpdateInfo fills the children through Set, which flags a
 * re-layout. It then starts an AutoHide coroutine that fades the banner out after the content's
 * delay, unless newer content has replaced it by then. Show and Hide fade Alpha over a time scaled
 * to the distance left, and Hide marks the view Hidden only once its fade completes.
 */
using System.Collections;
using TMPro;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.Utils;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Formatters = PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Workout.Training.FtpTest
{
  public class FtpTestInfoView : UIView
  {
    private const float DefaultWidth = 880f;
    private const float DefaultHeight = 128f;
    private const float DefaultTextWidth = 700f;
    private const float DefaultTextHeight = 34f;
    private const float DefaultValueLabelWidth = 130f;
    private const float DefaultValueLabelHeight = 112f;
    private const float IconSize = 64f;
    private const float ColoredCircleSize = 112f;

    private const float TextsVerticalInsets = 6f;
    private const float TextsHorizontalInsets = 24f;
    private const float ColoredCircleLeftInset = 8f;
    private const float ValueLabelRightInset = 170f;


    private UnityEngine.Sprite startIcon;
    private UnityEngine.Sprite violationIcon;
    private UnityEngine.Sprite cooldownIcon;


    /// <summary>
    /// Each icon sprite is loaded from Resources on first use and cached in its backing field, so
    /// later content switches reuse it.
    /// </summary>
    private UnityEngine.Sprite StartIcon =>
      startIcon ?? (startIcon = Resources.Load<UnityEngine.Sprite>("Images/Design3/FtpTest/icon-ride-motion"));
    private UnityEngine.Sprite ViolationIcon =>
      violationIcon ?? (violationIcon = Resources.Load<UnityEngine.Sprite>("Images/Design3/FtpTest/icon-race"));
    private UnityEngine.Sprite CooldownIcon =>
      cooldownIcon ?? (cooldownIcon = Resources.Load<UnityEngine.Sprite>("Images/Design3/FtpTest/icon-heart-rate"));

    private const float AlphaAnimationDuration = 0.5f;

    private UILabel titleLabel;
    private UILabel textLabel;
    private UILabel valueLabel;

    private UIView coloredCircle;

    private UIImage icon;

    private FtpTestInfoViewContent currentContent;

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(DefaultWidth, DefaultHeight);
      BackgroundColor = Colors.Design3.Background.Canvas;
      // A radius of float.MaxValue rounds the ends fully into a pill; the circle below gets half
      // its width for the same effect.
      SetCornerRadius(float.MaxValue);

      coloredCircle = UIRect.Create<UIView>(transform, "coloredCircle");
      coloredCircle.Size = new Vector2(ColoredCircleSize, ColoredCircleSize);
      coloredCircle.SetCornerRadius(coloredCircle.Width / 2f);

      titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text28ExtraBold, Colors.White);
      titleLabel.Size = new Vector2(DefaultTextWidth, DefaultTextHeight);
      titleLabel.OverflowMode = TextOverflowModes.Overflow;

      textLabel = LabelFactory.Design3.Create(transform, "textLabel", LabelStyles.Text24Bold, Colors.White);
      textLabel.Size = new Vector2(DefaultTextWidth, DefaultTextHeight);
      textLabel.OverflowMode = TextOverflowModes.Overflow;

      valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", LabelStyles.Text40ExtraBold, Colors.White);
      valueLabel.Size = new Vector2(DefaultValueLabelWidth, DefaultValueLabelHeight);
      valueLabel.OverflowMode = TextOverflowModes.Overflow;

      icon = UIRect.Create<UIImage>(transform);
      icon.name = "icon";

      icon.Size = new Vector2(IconSize, IconSize);
    }

    /// <summary>
    /// Any type other than Start, Violation or Cooldown throws ArgumentOutOfRangeException, before
    /// a coroutine starts or currentContent changes.
    /// </summary>
    public void UpdateInfo(FtpTestInfoViewContent content)
    {
      switch (content.Type)
      {
        case FtpTestInfoViewType.Start:
          Set(
            I18n.Get("WorkoutFtpTestInfoTitleTestStarted"),
            I18n.Get("WorkoutFtpTestInfoTextTestStarted"),
            string.Empty,
            Colors.Design3.NonContextual.Eucalyptus.Default,
            StartIcon);
          break;
        // Violation formats content.Value as a time with an "s" suffix. Cooldown truncates Value
        // to an int watt figure, so 187.9 shows as "187 W". Start leaves the value label empty.
        case FtpTestInfoViewType.Violation:
          Set(
            I18n.Get("WorkoutFtpTestInfoTitleTestViolation"),
            I18n.Get("WorkoutFtpTestInfoTextTestViolation"),
            Formatters.TimeFormatter.Format(content.Value, Formatters.TimeFormat.Style13) + "s",
            Colors.Design3.NonContextual.CrimsonRed.Default,
            ViolationIcon);
          break;
        case FtpTestInfoViewType.Cooldown:
          Set(
            I18n.Get("WorkoutFtpTestInfoTitleTestCooldown"),
            I18n.Get("WorkoutFtpTestInfoTextTestCooldown"),
            $"{(int) content.Value} W",
            Colors.Design3.NonContextual.JeansBlue.Default,
            CooldownIcon);
          break;
        default:
          throw new System.ArgumentOutOfRangeException();
      }

      // StartCoroutine runs AutoHide up to its first yield at once, so AutoHide's type check still
      // sees the previous currentContent. Assigning currentContent only after this call is what
      // makes that comparison against the old content work.
      StartCoroutine(AutoHide(content));
      currentContent = content;
    }

    public void Show(bool animated = false, System.Action completed = null)
    {
      Hidden = false;

      if (Alpha == 1f)
      {
        completed?.Invoke();
        return;
      }

      if (animated)
      {
        // Fade time is proportional to the alpha still to cover: from Alpha 0.4 it takes (1 - 0.4)
        // * 0.5 = 0.3 seconds.
        float duration = Mathf.Clamp01(1f - Alpha) * AlphaAnimationDuration;
        SetAlphaAnimated(1f, duration, () => completed?.Invoke());
      }
      else
      {
        // A running fade is stopped first so it cannot overwrite the alpha set next.
        StopAlphaAnimation();
        Alpha = 1f;
        completed?.Invoke();
      }
    }

    public void Hide(bool animated = false, System.Action completed = null)
    {
      // Appending to the delegate makes Hidden turn true only when the fade ends. It also works
      // when completed was null, because adding to null yields the lambda alone.
      completed += () => { Hidden = true; };

      if (Alpha == 0f)
      {
        completed?.Invoke();
        return;
      }

      if (animated)
      {
        // From Alpha 0.6 the fade out lasts 0.6 * 0.5 = 0.3 seconds.
        float duration = Mathf.Clamp01(Alpha) * AlphaAnimationDuration;
        SetAlphaAnimated(0f, duration, () => completed?.Invoke());
      }
      else
      {
        StopAlphaAnimation();
        Alpha = 0f;
        completed?.Invoke();
      }
    }

    /// <summary>
    /// Only the title, the value label and the circle take the accent color; the text label keeps
    /// the white set in Initialize. Flagging NeedsLayoutChildren lets the new value text decide in
    /// LayoutChildren whether trimming happens.
    /// </summary>
    private void Set(string newTitle, string newText, string newVal, Color newColor, Sprite newIcon)
    {
      titleLabel.Text = newTitle.ToUpper();
      textLabel.Text = newText;
      valueLabel.Text = newVal;
      icon.Sprite = newIcon;
      coloredCircle.BackgroundColor = newColor;
      valueLabel.Color = newColor;
      titleLabel.Color = newColor;
      NeedsLayoutChildren = true;
    }

    private IEnumerator AutoHide(FtpTestInfoViewContent content)
    {
      // Content of the same type as the one shown before starts no timer, so repeated updates of
      // one type leave any earlier timer in charge.
      if (currentContent != null && currentContent.Type == content.Type)
      {
        yield break;
      }

      if (content.AutoHideTime <= 0)
      {
        yield break;
      }

      yield return new WaitForSeconds((float) content.AutoHideTime);

      // Hides only if no later UpdateInfo has replaced currentContent during the wait.
      if (currentContent == content)
      {
        Hide(true);
      }
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      coloredCircle.CenterY = Height / 2;
      coloredCircle.Left = ColoredCircleLeftInset;

      icon.Center = coloredCircle.Center;

      // The title sits just above and the text just below the circle's vertical center, both 24
      // units right of the circle. With the circle at left 8 and width 112, both start at x = 144.
      textLabel.Top = coloredCircle.CenterY + TextsVerticalInsets;
      textLabel.Left = coloredCircle.Right + TextsHorizontalInsets;

      titleLabel.Bottom = coloredCircle.CenterY - TextsVerticalInsets;
      titleLabel.Left = textLabel.Left;

      valueLabel.CenterY = coloredCircle.CenterY;
      // With the default width 880, the value label starts at 880 - 170 = 710, so the limit passed
      // to TrimSize below is 710 - 24 = 686.
      valueLabel.Left = Width - ValueLabelRightInset;

      // With an empty value, as for Start, trimming is skipped.
      if (valueLabel.Text.IsNullOrEmpty()) return;

      var maxTextWidth = valueLabel.Left - TextsHorizontalInsets;
      textLabel.TrimSize(maxTextWidth);
      titleLabel.TrimSize(maxTextWidth);
    }
  }
}
