/*
 * Shows the current virtual gear as a localized label in a small black box that masks its
 * children, and plays a short slide animation when a shift arrives while the view is active.
 * SetGearAnimated fills in the incoming and outgoing labels. StartAnimation picks the up or down
 * icon, resets every tween through AbortAnimation and then starts the coroutine. The coroutine
 * slides the old label out, the new label in and the icon across over 0.35 seconds, then hides the
 * extras after 0.4. SetGear changes the text directly and cancels any animation in progress.
 */
using System.Collections;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Shifting
{
    public class DistanceWorkoutShiftingView : UIView, IShiftingView
    {
        private const int ViewWidth = 100;
        private const int ViewHeight = 36;
        private const int TextSize = 20;
        private const float IndicatorIconSize = 32f;

        private UILabel gearLabel;
        private UILabel oldGearLabel;
        private UIImageView gearUpImage;
        private UIImageView gearDownImage;
        private UIImageView currentShiftingIcon;

        protected override void Awake()
        {
            base.Awake();
            this.AddComponent<ShiftingViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            // Masking clips the labels and icon while the animation moves them up to twice the
            // view height away from the center.
            MaskChildren = true;
            
            gearLabel = Common.Factories.LabelFactory.Create(transform, TextSize, FontTypeFace.Proportional);
            gearLabel.name = nameof(gearLabel);
            gearLabel.Font = Fonts.Workouts.Roboto700;
            gearLabel.Color = Colors.White;
            gearLabel.Text = GearText(0);

            oldGearLabel = Common.Factories.LabelFactory.Create(transform, TextSize, FontTypeFace.Proportional);
            oldGearLabel.name = nameof(oldGearLabel);
            oldGearLabel.Font = Fonts.Workouts.Roboto700;
            oldGearLabel.Color = Colors.White;
            oldGearLabel.Text = GearText(0);

            gearUpImage = UIRect.Create<UIImageView>(transform, "gearUpImage");
            gearUpImage.Size = new Vector2(IndicatorIconSize, IndicatorIconSize);
            gearUpImage.Sprite = Resources.Load<Sprite>("Images/Common/Shifting/icon-shifting-up");
            gearUpImage.Active = false;
            
            gearDownImage = UIRect.Create<UIImageView>(transform, "gearDownImage");
            gearDownImage.Size = new Vector2(IndicatorIconSize, IndicatorIconSize);
            gearDownImage.Sprite = Resources.Load<Sprite>("Images/Common/Shifting/icon-shifting-down");
            gearDownImage.Active = false;

            gearLabel.TrimSize();
            // The box is 100 wide, or the measured text width plus 40 if that is larger; it is
            // measured only once, from the first-gear text set above.
            var width = Mathf.Max(ViewWidth, gearLabel.Width + 40);
            gearLabel.Width = width;

            // The old label takes the new label's size so both travel identical, symmetric paths
            // during the slide.
            oldGearLabel.Size = gearLabel.Size;
            oldGearLabel.Active = false;
            
            Size = new Vector2(width, ViewHeight);
            BackgroundColor = Colors.Black;
            Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            var center = Size/2;
            gearLabel.Center = center;
            oldGearLabel.Center = center;
            gearUpImage.Center = center;
            gearDownImage.Center = center;
        }

        public void SetGearAnimated(Backend.Device.Shifting.VirtualGear newGear, Backend.Device.Shifting.VirtualGear oldGear)
        {
            if (newGear == null || oldGear == null)
            {
                return;
            }
            
            // Unity cannot start a coroutine on an inactive GameObject, so an inactive view takes
            // the new gear without animation.
            if (!Active)
            {
                SetGear(newGear);
                return;
            }
            
            oldGearLabel.Text = GearText(oldGear.Index);
            gearLabel.Text = GearText(newGear.Index);

            // Only a strictly greater new index selects the up icon, so equal indices animate as a
            // down shift.
            StartAnimation(newGear.Index > oldGear.Index);
        }

        public void SetGear(Backend.Device.Shifting.VirtualGear newGear)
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
            // dirCoef flips every offset below. For an up shift with ViewHeight 36, the new label
            // starts 72 from center on the negative side and ends at center, the old label moves
            // from center to +72, and the icon travels from -36 to +36.
            var dirCoef = currentShiftingIcon == gearUpImage ? 1 : -1;
            
            var center = Size / 2;
            var upIconPosition = center + new Vector2(0, ViewHeight * dirCoef);
            var oldGearPosition = center + new Vector2(0, ViewHeight * 2 * dirCoef);
            var lowIconPosition = center - new Vector2(0, ViewHeight * dirCoef);
            var newGearPosition = center - new Vector2(0, ViewHeight * 2 * dirCoef);

            oldGearLabel.Center = center;
            gearLabel.Center = newGearPosition;
            currentShiftingIcon.Center = lowIconPosition;
            
            currentShiftingIcon.Active = true;
            oldGearLabel.Active = true;
            
            // Each target center minus half the element's size gives the corner position that
            // SetPositionAnimated is passed.
            oldGearLabel.SetPositionAnimated(oldGearPosition - oldGearLabel.Size / 2, 0.35f);
            gearLabel.SetPositionAnimated(center - gearLabel.Size / 2, 0.35f);
            currentShiftingIcon.SetPositionAnimated(upIconPosition - currentShiftingIcon.Size / 2, 0.35f); 
            // Waiting slightly longer than the 0.35-second tweens lets them finish before the old
            // label and icon are hidden.
            yield return new WaitForSeconds(0.4f);
            
            currentShiftingIcon.Active = false;
            oldGearLabel.Active = false;
        }

        private void StartAnimation(bool shiftUp)
        {
            // This must be assigned before the coroutine starts, because AnimationCoroutine reads
            // it to choose the direction.
            currentShiftingIcon = shiftUp ? gearUpImage : gearDownImage;
            // Clears any animation still running, so a quick second shift restarts from the
            // centered layout rather than from mid-slide positions.
            AbortAnimation();
            StartCoroutine(nameof(AnimationCoroutine));
        }

        private void AbortAnimation()
        {   
            gearUpImage.StopAllAnimations();    
            gearDownImage.StopAllAnimations();
            gearLabel.StopAllAnimations();
            oldGearLabel.StopAllAnimations();
            
            gearLabel.Center = Size / 2;
            gearUpImage.Active = false;
            gearDownImage.Active = false;
            oldGearLabel.Active = false;
            gearLabel.Active = true;
            
            // Stopping by name matches the name-based StartCoroutine call; a coroutine started
            // from an IEnumerator reference would not be stopped this way.
            StopCoroutine(nameof(AnimationCoroutine));
        }

        private static string GearText(int gearIndex)
        {
            // Gear indexes are zero-based, so index 0 is passed to the "ShiftingCurrentGear" text
            // as 1, and the result is upper-cased.
            return I18n.Get("ShiftingCurrentGear", gearIndex + 1).ToUpper();
        }
    }
}
