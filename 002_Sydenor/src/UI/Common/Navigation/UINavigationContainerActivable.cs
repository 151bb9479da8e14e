/*
 * Highlight container for sliders that must be activated before they can be moved. Focusing a
 * slider makes it non-interactive. Each Submit turns keys mode on or off: entering keys mode backs
 * up and replaces the node's directed navigation types and makes the slider interactable, and
 * leaving it restores them. While keys mode is on, the highlight tracks the slider handle and
 * follows it on every navigation trigger. Update defocuses the slider and hides the container when
 * the focused slider's rect becomes inactive.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerActivable : UINavigationContainerDefault
    {
        private bool keysActive;
        private Node currentNode;
        private DirectedNavigationExt.ConfigTypes configTypesBackup;

        /// <summary>
        /// A hard cast. It holds because currentNode is only assigned in OnFocus after checking
        /// that its Rect is a UIBaseSlider.
        /// </summary>
        private UIBaseSlider CurrentSlider => currentNode == null ? null : (UIBaseSlider)currentNode.Rect;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Handlers are attached on enable and removed on disable, so input reaches this
            // container only while it is enabled.
            InputController.Instance.Submit += OnSubmit;
            InputController.Instance.NavigationTrigger += OnNavigate;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            InputController.Instance.Submit -= OnSubmit;
            InputController.Instance.NavigationTrigger -= OnNavigate;
        }

        public override UIRect TargetUIItem()
        {
            var targetRect = base.TargetUIItem();
            // Only in keys mode does the highlight move from the whole slider to its handle.
            if (keysActive)
                if (targetRect is UIBaseSlider slider)
                    return slider.Handle;

            return targetRect;
        }

        public override Vector2 GetTargetUIPosition(UIRect screen)
        {
            if (!keysActive)
                return base.GetTargetUIPosition(screen);

            var targetRect = TargetUIItem();

            var currentRect = GetNavigation().Selected?.Rect;
            if (currentRect is null)
                return base.GetTargetUIPosition(screen);

            var slider = currentRect.GetComponent<UIBaseSlider>();
            if (slider is null)
                return base.GetTargetUIPosition(screen);

            // Starts from the handle's parent position on screen, then shifts along the slider
            // axis to the handle's leading edge. For example, a horizontal handle at localPos.x 40
            // with pivot.x 0.5 and width 20 gives an x offset of 30 and a y offset of 0.
            targetRect.ParentRect.TryGetPositionInParent(screen, out Vector2 pos);

            var localPos = targetRect.RectTransform.localPosition;
            if (slider.Horizontal)
                return pos + new Vector2(localPos.x - targetRect.RectTransform.pivot.x * targetRect.RectTransform.rect.width, 0);
            else
                return pos + new Vector2(0, localPos.y - targetRect.RectTransform.pivot.y * targetRect.RectTransform.rect.height);
        }

        public override void OnFocus(Node node)
        {
            base.OnFocus(node);

            if (node.Rect is UIBaseSlider slider)
            {
                // A focused slider ignores direct input until Submit enables keys mode.
                slider.SliderComponent.interactable = false;
                currentNode = node;
            }

            // Every focus, slider or not, starts outside keys mode.
            keysActive = false;
        }

        public override void OnDefocus(Node node)
        {
            base.OnDefocus(node);
            if (CurrentSlider != null)
            {
                // ActiveKeys(false) leaves the slider non-interactive, so the next line sets it
                // back to interactable once focus has left.
                ActiveKeys(false);
                CurrentSlider.SliderComponent.interactable = true;
            }
        }

        protected override void Update()
        {
            base.Update();
            // If the focused slider's rect becomes inactive, the container defocuses it and hides
            // itself.
            if (currentNode != null && currentNode.Rect != null && !currentNode.Rect.Active)
            {
                OnDefocus(currentNode);
                Active = false;
            }
        }

        private void OnSubmit()
        {
            ActiveKeys(!keysActive);
        }

        private void OnNavigate()
        {
            // Outside keys mode, navigation moves focus and the base class handles the highlight.
            // Inside it, the highlight is refreshed so it follows the handle.
            if (!keysActive)
                return;

            var navigation = GetNavigation();
            if (navigation)
                navigation.RefreshSelectionContainer();
        }

        private void ActiveKeys(bool active)
        {
            keysActive = active;
            if (CurrentSlider != null)
            {
                if (active)
                {
                    // The node's current types are saved here so that leaving keys mode can put
                    // them back.
                    configTypesBackup = currentNode.DirectedNavigation.Types;

                    // Legacy nodes are disabled as well so legacy navigation also stops moving
                    // focus. They are re-enabled when keys mode ends.
                    if (currentNode.Legacy)
                        currentNode.Enable = false;

                    currentNode.DirectedNavigation.Types = new DirectedNavigationExt.ConfigTypes();
                }
                else
                {
                    // Restoring happens only when a backup exists, so a second ActiveKeys(false)
                    // cannot overwrite the types with null. Legacy nodes are re-enabled only
                    // together with that restore.
                    if (configTypesBackup != null)
                    {
                        currentNode.DirectedNavigation.Types = configTypesBackup;
                        if (currentNode.Legacy)
                            currentNode.Enable = true;
                    }

                    configTypesBackup = null;
                }

                // The slider is interactable exactly while keys mode is on.
                CurrentSlider.SliderComponent.interactable = keysActive;
            }
        }
    }
}
