/*
 * Shows a pill-shaped prompt telling the rider to raise or lower cadence or power, with an arrow
 * icon and a localized line of text. SetIncrease and SetDecrease pick the text and the icon angle,
 * then Set shows the view unless a cadence prompt would replace a power prompt. KeepPace hides the
 * view, but only for the attribute it is showing. lastAttribute is the state these calls share.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Device;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class AttributeIndicatorView : UIView
    {
        private const string AnimationController = "AnimatedObjects/CadenceIndicator/Controller";
        private const string IconPath = "Images/Workouts/Icons/icon-cadence-up";
        private const float FixedHeight = 80;

        private UIImageView icon;
        private UILabel label;
        /// <summary>
        /// Attribute of the prompt now on screen, or None after KeepPace has hidden it;
        /// PriorityBlock and KeepPace both read it.
        /// </summary>
        private UiSydenorAttribute lastAttribute;

        protected override void Initialize()
        {
            base.Initialize();
            Height = FixedHeight;
            BackgroundColor = Colors.Workouts.Surface;
            // Using half the 80 px height as every corner radius gives the background round ends.
            CornerRadius = Vector4.one * (Height * .5f);

            icon = UIRect.Create<UIImageView>(transform, "icon");
            icon.BackgroundColor = Colors.Workouts.IndicationRed;
            icon.Size = new Vector2(48, 48);
            icon.CornerRadius = Vector4.one * (icon.Height * .5f);
            icon.Sprite = Resources.Load<Sprite>(IconPath);
            icon.Image.RectTransform.pivot = new Vector2(.5f, .5f);
            icon.Image.RectTransform.anchorMin = icon.Image.RectTransform.anchorMax = new Vector2(.5f, .5f);
            icon.Position = new Vector2(16, 16);

            label = LabelFactory.Create(transform, "", 28, Fonts.Workouts.FiraSansCondensed700);
            label.Color = Colors.Workouts.IndicationRed;
            label.name = "label";
            label.Height = Height;
            label.Left = icon.Right + 16;
            label.Alignment = TextAnchor.MiddleLeft;

            AddComponent<CanvasGroup>();
            var animator = AddComponent<Animator>();
            animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(AnimationController);
        }

        public void SetIncrease(UiSydenorAttribute attribute)
        {
            Set(GetIncreaseText(attribute), 0, attribute);
        }

        public void SetDecrease(UiSydenorAttribute attribute)
        {
            // The icon sprite points up, so turning it 180 degrees makes it point down for a
            // decrease.
            Set(GetDecreaseText(attribute), 180, attribute);
        }

        private void Set(string text, float angle, UiSydenorAttribute attribute)
        {
            // The text is built before this check, so an unsupported attribute throws even when
            // the update would be blocked.
            if (PriorityBlock(attribute))
            {
                return;
            }

            lastAttribute = attribute;
            label.Text = text;
            label.TrimWidth();
            // The label starts 16 px past the 48 px icon at x 16, so at 80; with 120 px of text
            // the view becomes 80 + 120 + 24 = 224 wide.
            Width = label.Right + 24;
            icon.Image.transform.eulerAngles = new Vector3(0, 0, angle);
            Active = true;
        }

        public void KeepPace(UiSydenorAttribute attribute)
        {
            // A cadence KeepPace while a power prompt is shown leaves that prompt visible.
            if (lastAttribute != attribute)
            {
                return;
            }

            lastAttribute = UiSydenorAttribute.None;
            Active = false;
        }

        /// <summary>
        /// Power outranks cadence: while a power prompt is shown, cadence prompts are ignored, but
        /// a power prompt may replace a cadence one.
        /// </summary>
        private bool PriorityBlock(UiSydenorAttribute attribute) =>
            attribute == UiSydenorAttribute.Cadence && lastAttribute == UiSydenorAttribute.Power;

        private static string GetIncreaseText(UiSydenorAttribute attribute)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.Cadence: return I18n.Workout.Get("WorkoutTrainingCadenceUp");
                case UiSydenorAttribute.Power: return I18n.Workout.Get("WorkoutTrainingPowerUp");
                // Only Cadence and Power have texts; None or any other value throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        private static string GetDecreaseText(UiSydenorAttribute attribute)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.Cadence: return I18n.Workout.Get("WorkoutTrainingCadenceDown");
                case UiSydenorAttribute.Power: return I18n.Workout.Get("WorkoutTrainingPowerDown");
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
