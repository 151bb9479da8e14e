/*
 * Highlight for plain sliders. It always targets the handle, places itself along the slider axis
 * at the handle's leading edge, and refreshes on every navigation trigger, with no Submit or keys
 * mode involved.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerSlider : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem()
        {
            var targetRect = GetNavigation().Selected?.Rect;

            if (targetRect is UIBaseSlider slider)
                return slider.Handle;

            return targetRect;
        }

        public override Vector2 GetTargetUIPosition(UIRect screen)
        {
            // For a slider selection this is the handle, so the offset below is measured from the
            // handle's parent.
            var targetRect = TargetUIItem();

            var currentRect = GetNavigation().Selected?.Rect;
            if (currentRect is null)
                return base.GetTargetUIPosition(screen);

            var slider = currentRect.GetComponent<UIBaseSlider>();
            if (slider is null)
                return base.GetTargetUIPosition(screen);

            // For example, a vertical slider with the handle at localPos.y 60, pivot.y 0.5 and
            // height 40 gives a y offset of 40 and an x offset of 0.
            targetRect.ParentRect.TryGetPositionInParent(screen, out Vector2 pos);

            var localPos = targetRect.RectTransform.localPosition;
            if (slider.Horizontal)
                return pos + new Vector2(localPos.x - targetRect.RectTransform.pivot.x * targetRect.RectTransform.rect.width, 0);
            else
                return pos + new Vector2(0, localPos.y - targetRect.RectTransform.pivot.y * targetRect.RectTransform.rect.height);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Attached only while enabled, so the refresh below runs only for the active
            // container.
            InputController.Instance.NavigationTrigger += OnNavigate;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            InputController.Instance.NavigationTrigger -= OnNavigate;
        }

        private void OnNavigate()
        {
            var navigation = GetNavigation();
            // The highlight is refreshed on each navigation trigger so it keeps up with the
            // handle's movement.
            if (navigation != null)
                navigation.RefreshSelectionContainer();
        }
    }
}
