/*
 * Button that shows a translucent white background while the pointer hovers over it and a clear
 * one otherwise, applied after the base class handles the pointer event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Common
{
    public class UIIconButton : global::PeldaRia.UI.UIButton
    {
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            BackgroundColor = Sydenor.UI.Common.Consts.Colors.Workouts.White24;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            BackgroundColor = Sydenor.UI.Common.Consts.Colors.Clear;
        }
    }
}
