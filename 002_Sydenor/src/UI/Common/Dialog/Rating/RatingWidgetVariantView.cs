/*
 * Replaces the rating widget's icons with five emoji images that fill in on hover. Every button
 * starts with its normal image. Hovering a button shows the hover image on it and on all buttons
 * before it, and leaving resets all five.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class RatingWidgetVariantView : RatingWidgetView
    {
        /// <summary>
        /// Index i of each array is the image for button i; both arrays hold five paths to match
        /// the fixed loops below.
        /// </summary>
        private string[] unsetPaths = new string[]
        {
            "Images/Rating/rating_emoji-1-normal",
            "Images/Rating/rating_emoji-2-normal",
            "Images/Rating/rating_emoji-3-normal",
            "Images/Rating/rating_emoji-4-normal",
            "Images/Rating/rating_emoji-5-normal"
        };

        private string[] setPaths = new string[]
        {
            "Images/Rating/rating_emoji-1-hover",
            "Images/Rating/rating_emoji-2-hover",
            "Images/Rating/rating_emoji-3-hover",
            "Images/Rating/rating_emoji-4-hover",
            "Images/Rating/rating_emoji-5-hover"
        };
        
        protected override void Initialize()
        {
            base.Initialize();

            // set initially unset images
            for (var i = 0; i < 5; i++)
            {
                GetStarImage(i).Image.Sprite = Resources.Load<Sprite>(unsetPaths[i]);
            }
        }

        protected override void OnHoverIn(GameObject hoveredButton)
        {
            // A hovered object that is not one of the Buttons leaves the images unchanged, but the
            // layout is still flagged. Example: hovering the third button gives index 2 and rating
            // 3, so images 0 to 2 show the hover version.
            var index = Array.FindIndex(Buttons, button => button.gameObject == hoveredButton);
            if (index != -1)
            {
                CustomSetRating(index + 1);
            }

            NeedsLayoutChildren = true;
        }

        protected override void OnHoverOut()
        {
            CustomSetRating(0);
            NeedsLayoutChildren = true;
        }

        void CustomSetRating(int rating)
        {
            for (var i = 0; i < 5; i++)
            {
                GetStarImage(i).Image.Sprite = i < rating ? Resources.Load<Sprite>(setPaths[i]) : Resources.Load<Sprite>(unsetPaths[i]);
            }
        }
    }
}
