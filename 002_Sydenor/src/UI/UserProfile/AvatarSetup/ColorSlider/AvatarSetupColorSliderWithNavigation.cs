/*
 * Adds controller and keyboard navigation to the color slider through two invisible views, each
 * carrying a Selectable. One view covers the whole slider and the other follows the handle.
 * SetupNavigation registers both with a UINavigation. Submit switches selection between them.
 * While the handle view is selected, Update moves Value from the Navigate input, and escape sends
 * selection back to the slider view. The Submit subscription lives only between OnEnable and
 * OnDisable.
 */
using System;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.UI.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Sydenor.UI.UserProfile.AvatarSetup.ColorSlider
{
    [Obsolete]
    public class AvatarSetupColorSliderWithNavigation : AvatarSetupColorSlider, IEscapeHandler
    {
#region Private fields

        private Node handleNode;
        private Node sliderNode;
        
        private UIView dummySliderView;
        private UIView dummyHandleView;

        private InputAction navigateAction;

#endregion

#region Private properties

        private Selectable SliderSelectable { get; set; }
        private Selectable HandleSelectable { get; set; }

        /// <summary>
        /// True while the handle is selected, the same case in which OnEscape moves the selection
        /// back to the slider.
        /// </summary>
        public bool BlockEscape => IsHandleSelected;
        /// <summary>
        /// Both checks compare against the object selected in EventSystem.current, so an event
        /// system must exist.
        /// </summary>
        private bool IsSliderSelected => EventSystem.current.currentSelectedGameObject == SliderSelectable.gameObject;
        private bool IsHandleSelected => EventSystem.current.currentSelectedGameObject == HandleSelectable.gameObject;

#endregion

#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();
            
            dummySliderView = UIRect.Create<UIView>(transform);
            dummySliderView.name = "dummySliderView";
            SliderSelectable = dummySliderView.AddComponent<Selectable>();
            
            dummyHandleView = UIRect.Create<UIView>(transform);
            dummyHandleView.name = "dummyHandleView";
            HandleSelectable = dummyHandleView.AddComponent<Selectable>();

            // Keeps the invisible handle view over the visible handle as the value changes.
            OnValueChanged.AddListener(AdjustDummyViewPosition);

            // The Navigate action is read once here and polled in Update.
            navigateAction = InputController.Instance.InputActions.UI.Navigate;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Paired with the removal in OnDisable, so a disabled slider ignores Submit and
            // handlers do not pile up.
            InputController.Instance.Submit += OnSubmit;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            InputController.Instance.Submit -= OnSubmit;
        }

#endregion

#region Public methods

        public Node SetupNavigation(UINavigation navigation)
        {
            handleNode = navigation.Add(HandleSelectable);
            sliderNode = navigation.Add(SliderSelectable);

            // The handle node's four directions are set through chained calls.
            handleNode.Left().Right().Down().Up();
            
            // Only the slider node is returned for linking; the handle is reached through Submit.
            return sliderNode;
        }

#endregion

#region Overrides - AvatarSetupColorSlider

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dummySliderView.Size = Size;
            
            if (Horizontal)
            {
                // Extending the view by one handle size along the slide axis lets it cover the
                // handle at both ends of the track.
                dummySliderView.Width += HandleSize;
            }
            else
            {
                dummySliderView.Height += HandleSize;
            }

            // Centres the enlarged view on the slider.
            dummySliderView.Center = Size / 2f;

            dummyHandleView.Size = new Vector2(HandleSize, HandleSize);
            dummyHandleView.SetCornerRadius(HandleSize / 2f);
            dummySliderView.SetCornerRadius(HandleSize / 2f);
        }

#endregion

#region Private methods

        private void AdjustDummyViewPosition(float sliderValue)
        {
            if (Horizontal)
            {
                // Example: slide length 290, dot width 10 and value 0.5 put the centre at 290 ×
                // 0.5 + 5 = 150.
                dummyHandleView.CenterX = HandleSlideAreaLength * sliderValue + handleColorDot.Width / 2f;
                dummyHandleView.CenterY = Height / 2f;
                return;
            }

            dummyHandleView.CenterX = Width / 2f;
            // The vertical case uses the same formula on Y.
            dummyHandleView.CenterY = HandleSlideAreaLength * sliderValue + handleColorDot.Height / 2f;
        }

        /// <summary>
        /// When submit is pressed, switches the selection between the slider and its handle.
        /// </summary>
        private void OnSubmit()
        {
            if (IsSliderSelected)
            {
                // The return is needed: once the handle is selected, the check below would be true
                // and would select the slider again straight away.
                HandleSelectable.Select();
                return;
            }

            if (IsHandleSelected)
            {
                SliderSelectable.Select();
            }
        }

#endregion
        
#region Overrides - MonoBehaviour

        protected override void Update()
        {
            base.Update();

            if (!IsHandleSelected)
            {
                return;
            }

            Vector2 navigation = navigateAction.ReadValue<Vector2>();
            // With the stick fully pushed, the value moves 0.25 per second, so crossing from 0 to
            // 1 takes four seconds.
            var moveValue = (Horizontal ? navigation.x : navigation.y) * Time.deltaTime * 0.25f;
            // On a vertical slider, pressing up lowers the value; the result is clamped to 0 to 1.
            Value = Mathf.Clamp01(Value + (Horizontal ? moveValue : -moveValue));
        }

#endregion
        
#region Interface implementations - IEscapeHandler

        void IEscapeHandler.OnEscape()
        {
            // Does nothing while the slider view, or nothing, is selected.
            if (IsHandleSelected)
            {
                SliderSelectable.Select();
            }
        }

#endregion
    }
}
