/*
 * Shows the current virtual gear as translated "gear n" text on a rounded 200x58 panel. On a
 * shift, the old number slides out, the new one slides in and an up or down arrow passes between
 * them. Awake adds a ShiftingViewController, which calls SetGear or SetGearAnimated. Both paths go
 * through AbortAnimation, which stops any running tweens and coroutine and puts the gear label
 * back in its resting state. Masking keeps the sliding labels inside the panel.
 */
using System.Collections;
using PeldaRia.UI;
using Sydenor.Backend.Device.Shifting;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;
using UnityEngine.Assertions;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Shifting
{
    public class ShiftingView : UIView, IShiftingView
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 26;
        private const int TextSize = 14;
        private const int TextCenterVOffset = 14;
        private const float IndicatorIconSize = 32f;
       
        private UILabel gearLabel;
        private UILabel oldGearLabel;
        private UIImageView gearUpImage;
        private UIImageView gearDownImage;
        private UIImageView currentShiftingIcon;
        private float ExtendedHeight => 58f;

        protected override void Awake()
        {
            base.Awake();
            AddComponent<ShiftingViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Masking clips the labels while they are up to 52 units away from the centre during
            // the slide.
            MaskChildren = true;

            gearLabel = LabelFactory.Create(transform, TextSize, FontTypeFace.Proportional);
            gearLabel.name = nameof(gearLabel);
            gearLabel.Text = GearText(0);
            oldGearLabel = LabelFactory.Create(transform, TextSize, FontTypeFace.Proportional);
            oldGearLabel.name = nameof(oldGearLabel);
            oldGearLabel.Text = GearText(0);

            gearUpImage = UIRect.Create<UIImageView>(transform, nameof(gearUpImage));
            gearUpImage.Size = new Vector2(IndicatorIconSize, IndicatorIconSize);
            gearUpImage.Sprite = Resources.Load<Sprite>("Images/Common/Shifting/icon-shifting-up");
            gearUpImage.Active = false;

            gearDownImage = UIRect.Create<UIImageView>(transform, nameof(gearDownImage));
            gearDownImage.Size = new Vector2(IndicatorIconSize, IndicatorIconSize);
            gearDownImage.Sprite = Resources.Load<Sprite>("Images/Common/Shifting/icon-shifting-down");
            gearDownImage.Active = false;

            // The label is trimmed to its text and then set to the full width. The old label
            // copies this size so both slide the same way.
            gearLabel.TrimSize();
            gearLabel.Width = ViewWidth;
            oldGearLabel.Size = gearLabel.Size;
            oldGearLabel.Active = false;

            Size = new Vector2(ViewWidth, ExtendedHeight);
            SetCornerRadius(16f);
            BackgroundColor = new Color(0.23f, 0.23f, 0.25f);
            Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The resting centre is half the width across and 14 in from the height, for example
            // (100, 44) on the 200x58 panel.
            var center = new Vector2(Width / 2f, Height - TextCenterVOffset);
            gearLabel.Center = center;
            oldGearLabel.Center = center;
            gearUpImage.Center = center;
            gearDownImage.Center = center;
        }

        public void SetGearAnimated(VirtualGear newGear, VirtualGear oldGear)
        {
            if (newGear == null || oldGear == null)
            {
                return;
            }

            // A hidden view sets the gear without animating.
            if (!Active)
            {
                SetGear(newGear);
                return;
            }

            oldGearLabel.Text = GearText(oldGear.Index);
            gearLabel.Text = GearText(newGear.Index);
            // A higher gear index picks the up arrow, a lower or equal one the down arrow.
            StartAnimation(newGear.Index > oldGear.Index);
        }

        public void SetGear(VirtualGear newGear)
        {
            if (newGear == null)
            {
                return;
            }

            gearLabel.Text = GearText(newGear.Index);
            AbortAnimation();
        }

        private IEnumerator AnimationCoroutine()
        {
            // For an up shift the new label starts at an offset of -52 and moves to the centre,
            // and the old label moves from the centre to +52. The arrow goes from -26 to +26. A
            // down shift flips every sign.
            var shiftOffsetMultiply = currentShiftingIcon == gearUpImage ? 1 : -1;
            var gearLabelCenter = new Vector2(Width / 2f, Height - TextCenterVOffset);

            var oldGearLabelCenterInAni1 = gearLabelCenter + new Vector2(0, 26f * shiftOffsetMultiply);
            var oldGearLabelCenterInAni2 = gearLabelCenter + new Vector2(0, 52f * shiftOffsetMultiply);
            var gearLabelCenterInAni1 = gearLabelCenter + new Vector2(0, -26f * shiftOffsetMultiply);
            var gearLabelCenterInAni2 = gearLabelCenter + new Vector2(0, -52f * shiftOffsetMultiply);

            //Start animation
            oldGearLabel.Center = gearLabelCenter;
            gearLabel.Center = gearLabelCenterInAni2;
            currentShiftingIcon.Center = gearLabelCenterInAni1;
            currentShiftingIcon.Active = true;
            oldGearLabel.Active = true;

            //Animate
            oldGearLabel.SetPositionAnimated(oldGearLabelCenterInAni2 - oldGearLabel.Size / 2, 0.35f);
            gearLabel.SetPositionAnimated(gearLabelCenter - gearLabel.Size / 2, 0.35f);
            currentShiftingIcon.SetPositionAnimated(oldGearLabelCenterInAni1 - currentShiftingIcon.Size / 2, 0.35f);

            // The wait is a little longer than the 0.35 s tweens, so they finish before the old
            // label and arrow are hidden.
            yield return new WaitForSeconds(0.4f);

            //End animation
            currentShiftingIcon.Active = false;
            oldGearLabel.Active = false;
        }

        private void StartAnimation(bool shiftUp)
        {
            currentShiftingIcon = shiftUp ? gearUpImage : gearDownImage;

            // Aborting first stops an earlier shift's tweens and coroutine before new start
            // positions are set. StopCoroutine by name only stops coroutines that were started by
            // name, which is why StartCoroutine is also given nameof.
            AbortAnimation();
            StartCoroutine(nameof(AnimationCoroutine));
        }

        private void AbortAnimation()
        {
            //Stop immediate previous animation
            gearUpImage.StopAllAnimations();
            gearDownImage.StopAllAnimations();
            gearLabel.StopAllAnimations();
            oldGearLabel.StopAllAnimations();
           
            //Stop imidiate original animation
            gearLabel.Center = new Vector2(Width / 2f, Height - TextCenterVOffset);
            gearUpImage.Active = false;
            gearDownImage.Active = false;
            oldGearLabel.Active = false;
            gearLabel.Active = true;

            //Stop animation coroutine
            StopCoroutine(nameof(AnimationCoroutine));
        }

        private static string GearText(int gearIndex)
        {
            // Gear indexes start at 0 and the text starts at 1, so index 0 gives the translated
            // text for gear 1, upper-cased.
            return I18n.Get("ShiftingCurrentGear", gearIndex+1).ToUpper();
        }
    }
}
