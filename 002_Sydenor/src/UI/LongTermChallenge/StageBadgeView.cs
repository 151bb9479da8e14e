/*
 * Displays a stage badge image loaded from a URL, with a round background drawn behind it. Set
 * picks the completed or normal badge URL and keeps the image clear until it loads; ImageLoaded
 * then shows it at full white if the stage is unlocked, or at White60 if it is locked. Selection
 * and pointer hover both change the background's colour. Selection also enlarges the background
 * and turns it yellow, and while a badge is selected, hover changes are ignored. Clicks go through
 * a Unity Button whose listener is replaced on every Set, or which is destroyed when no action is
 * given.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.LongTermChallenge.Model;
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.LongTermChallenge
{
    public class StageBadgeView :
        UICachedRawImageView,
        IPointerEnterHandler,
        IPointerExitHandler,
        IDeselectHandler,
        IPointerClickHandler
    {
        /// <summary>
        /// Background diameter when the badge is not selected. The selected size of 80 makes it
        /// stick out 8 units past each edge of a 64-unit circle.
        /// </summary>
        private const float NormalBgSize = 64;
        private const float SelectedBgSize = 80;

        private Button buttonComponent;

        private UIView backgroundView;
        private bool stageUnlocked;
        private bool selected;
        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                // Resizing alone does not move the background, so the layout flag below makes
                // LayoutChildren re-center it on the badge.
                backgroundView.Size = selected ? new Vector2(SelectedBgSize, SelectedBgSize) : new Vector2(NormalBgSize, NormalBgSize);
                backgroundView.BackgroundColor = selected ? Colors.Design3.NonContextual.JonquilYellow.Default : Colors.Design3.Background.Canvas;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Hides the base Url so that only Set can change it, which keeps the URL matched with the
        /// unlocked state used when the image loads.
        /// </summary>
        public new string Url
        {
            get { return base.Url; }
            private set { base.Url = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Navigation mode None keeps Unity's automatic navigation from picking this button up.
            buttonComponent = this.AddComponent<Button>();
            var nav = buttonComponent.navigation;
            nav.mode = Navigation.Mode.None;
            buttonComponent.navigation = nav;

            // Runs after the image finishes loading; see Set, which makes the image clear until
            // then.
            Loaded = ImageLoaded;
            this.AddComponent<MouseOverPointer>();

            backgroundView = UIRect.Create<UIView>(transform, "backgroundView");
            // Being the first sibling draws the background beneath the badge image.
            backgroundView.SetAsFirstSibling();
            backgroundView.Size = new Vector2(NormalBgSize, NormalBgSize);
            backgroundView.BackgroundColor = Colors.Design3.Background.Canvas;
        }

        private void ImageLoaded()
        {
            Color = stageUnlocked ? Sydenor.UI.Common.Consts.Colors.White : Sydenor.UI.Common.Consts.Colors.White60;
        }

        public void Set(LongTermChallengeStageData stage, bool completedByUser, Action<LongTermChallengeStageData> clickAction = null)
        {
            stageUnlocked = stage.IsUnlocked;
            // Keeps the badge invisible until ImageLoaded restores a visible colour, so nothing is
            // shown before the new URL has loaded.
            Color = Colors.Clear;
            Url = completedByUser ? stage.CompletedBadgeUrl : stage.BadgeUrl;

            if (clickAction != null)
            {
                // A previous Set with no action may have destroyed the button, so it is recreated
                // here.
                if (buttonComponent == null)
                {
                    buttonComponent = this.AddComponent<Button>();
                }

                // Clearing first means that repeated Set calls replace the handler and do not
                // stack several.
                buttonComponent.onClick.RemoveAllListeners();
                buttonComponent.onClick.AddListener(() => clickAction?.Invoke(stage));
            }
            else if (buttonComponent != null)
            {
                // With no click action, the Button is removed entirely, so the badge no longer
                // behaves as a button.
                buttonComponent.onClick.RemoveAllListeners();
                Destroy(buttonComponent);
                buttonComponent = null;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Resets the hover colour so a view that is disabled while hovered does not come back
            // highlighted.
            HoverChanged(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            HoverChanged(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            HoverChanged(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HoverChanged(false);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            HoverChanged(false);
        }

        private void HoverChanged(bool hoverActive)
        {
            // The selected colour and size take precedence; hover must not overwrite the yellow
            // background.
            if (Selected)
            {
                return;
            }

            backgroundView.BackgroundColor = hoverActive ? Colors.Design3.NonContextual.ElectricIndigo.Default : Colors.Design3.Background.Canvas;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // A radius of half the width rounds a square badge into a circle. For example, a width
            // of 64 gives a radius of 32.
            SetCornerRadius(Width / 2);
            // A huge radius makes the background fully round at either size.
            backgroundView.SetCornerRadius(float.MaxValue);
            backgroundView.CenterX = Width / 2;
            backgroundView.CenterY = Height / 2;
        }
    }
}
