/*
 * Adds hover, click and selection handling to a card view. Awake makes sure a MouseOverPointer
 * exists and, except on mobile, builds a hidden shadow view parked under the card. On pointer
 * enter the shadow moves into the card's parent at the card's current rectangle and goes behind
 * its siblings, while the card is widened and shifted. Pointer exit, a click or the shadow's own
 * exit undo this through DisableShadow. Select events are raised again through OnSelected, passing
 * the card itself.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.Cards
{
    /// <summary>
    /// Behaviour component that makes a <see cref="UIView"/> selectable by UI events.
    /// </summary>
    public class SelectableCard: UIBehaviourWithLog, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler
    {
        public class ButtonSelectedEvent : UnityEvent<SelectableCard>
        {
        }

        public readonly ButtonSelectedEvent OnSelected = new ButtonSelectedEvent();

        private const float BorderThickness = 1f;

        private const float HoverOffset = 16f;

        private readonly Color borderColor = Colors.Workouts.White16;
        private readonly Color mouseOverShadowColor = Colors.Workouts.Black;
        private readonly Color shadowBorderColor = Colors.Workouts.White24;
        /// <summary>
        /// Half the hover offset on x and the full offset on y, so a hovered card moves by (-8,
        /// -16).
        /// </summary>
        private readonly Vector2 shift = new Vector2(-HoverOffset / 2, -HoverOffset);


        private SelectableCard.Shadow shadow;
        private UIView view;
        private Vector2 shiftedPosition;

        private BuildConfig buildConfig;

        /// <summary>
        /// Returns the Button already on the object or adds one, so the properties below always
        /// have a component to act on.
        /// </summary>
        public Button ButtonComponent => transform.TryGetComponent(out Button button) ? button : Unity.VisualScripting.ComponentHolderProtocol.AddComponent<Button>(transform);

        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set => ButtonComponent.interactable = value;
        }

        public Button.ButtonClickedEvent OnClick
        {
            get => ButtonComponent.onClick;
            set => ButtonComponent.onClick = value;
        }

        /// <inheritdoc/>
        protected override void Awake()
        {
            base.Awake();

            buildConfig = BuildConfig.GetInstance();
            view = GetComponent<UIView>();
            if (view == null)
            {
                log.Warn("SelectableCard is intended for use with descendants of UIView only.");
            }

            Unity.VisualScripting.ComponentHolderProtocol.AddComponent<MouseOverPointer>(transform);
            if (Platform.IsMobile)
            {
                // On mobile no shadow is created, so every hover handler and DisableShadow return
                // early.
                return;
            }

            shadow = UIRect.Create<Shadow>(transform, "shadow");
            // Lets the pointer leaving the shadow end the hover. The null event skips the shadow
            // filter in OnPointerExit.
            shadow.PointerExit = () =>
            {
                OnPointerExit(null);
            };
            shadow.BackgroundColor = mouseOverShadowColor;
            // Parked under the card while inactive, so it follows the card until a hover moves it.
            shadow.Parent = view.transform;
            shadow.Active = false;
        }

        /// <inheritdoc/>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Platform.IsMobile)
            {
                return;
            }

            if (view.IsDestroyed() || shadow == null || shadow.Active)
            {
                return;
            }

            shadow.Parent = view.Parent;
            shadow.Position = view.Position;
            shadow.Active = true;
            shadow.Size = view.Size;
            // First sibling so the shadow draws behind the raised card and the parent's other
            // children.
            shadow.SetAsFirstSibling();

            // Widens the card by HoverOffset on x only. A 364-wide card gets scale 380 / 364,
            // about 1.044.
            view.Scale = new Vector3((view.Size.x + HoverOffset) / shadow.Size.x, 1.0f);
            view.Position += shift;
            // Remembered so DisableShadow undoes the shift only if nothing else has moved the card
            // in the meantime.
            shiftedPosition = view.Position;
        }

        /// <inheritdoc/>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (view.IsDestroyed() || shadow == null || !shadow.Active)
            {
                return;
            }

            // Filter out exit event of pointer which goes outside
            if (eventData != null && eventData.pointerEnter == shadow.gameObject)
            {
                return;
            }

            DisableShadow();
        }

        /// <inheritdoc/>
        public void OnPointerClick(PointerEventData eventData)
        {
            // A click always ends the hover effect, whether or not the pointer is still over the
            // card.
            DisableShadow();
        }

        /// <inheritdoc/>
        public void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(this);
        }

        private void DisableShadow()
        {
            if (shadow == null)
            {
                return;
            }

            if (view.Position == shiftedPosition)
            {
                view.Position -= shift;
            }

            view.Scale = Vector3.one;
            shadow.Active = false;
            shadow.Parent = view.transform;
        }

        /// <summary>
        /// View that are displayed as shadow.
        /// </summary>
        private class Shadow : UIView, IPointerExitHandler
        {
            public Action PointerExit;

            public void OnPointerExit(PointerEventData eventData)
            {
                PointerExit?.Invoke();
            }
        }
    }
}
