/*
 * A star rating widget that previews a rating while the pointer hovers over a star. Initialize
 * attaches enter and exit triggers to every star button. Entering a star shows the rating up to
 * that star, and leaving it resets the rating to zero; each of these is followed by a relayout.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Rating;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class RatingWidgetView : InteractiveRatingView
    {
        protected override string StarPath => "Images/Rating/rating_w_star_default";

        protected override string HoveredStarPath => "Images/Rating/rating_w_star_hover";

        protected override void Initialize()
        {
            base.Initialize();

            foreach (Button button in Buttons)
            {
                // Each button gets its own EventTrigger. The foreach variable is captured per
                // iteration, so every listener refers to its own button.
                EventTrigger onHover = button.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry pointerEnterEvent = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.PointerEnter
                };
                pointerEnterEvent.callback
                    .AddListener(eventData => OnHoverIn(button.gameObject));
                onHover.triggers.Add(pointerEnterEvent);

                EventTrigger.Entry pointerExitEvent = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.PointerExit
                };
                pointerExitEvent.callback
                    .AddListener(eventData => OnHoverOut());
                onHover.triggers.Add(pointerExitEvent);
            }
        }

        protected virtual void OnHoverIn(GameObject hoveredButton)
        {
            // Indexes in Buttons start at zero, so hovering the third button sets a rating of 3.
            // An object that matches no button gives -1 and leaves the rating unchanged, although
            // the relayout still runs.
            int buttonIndex =
                Array.FindIndex(Buttons, button => button.gameObject == hoveredButton);

            if (buttonIndex != -1)
                SetRating(buttonIndex + 1);

            NeedsLayoutChildren = true;
        }

        protected virtual void OnHoverOut()
        {
            // Leaving any star resets the rating to 0, no matter which star was hovered.
            SetRating(0);
            NeedsLayoutChildren = true;
        }
    }
}
