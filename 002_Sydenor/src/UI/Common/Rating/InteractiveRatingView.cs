/*
 * Makes the star rating clickable. After the base view builds its stars, each star gets a button
 * whose click first reports the 1-based rating through RatingChangedAction and then recolors the
 * stars with SetRating. The star's index is looked up from its child position at click time rather
 * than captured from the loop.
 */
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Rating
{
    public class InteractiveRatingView : RatingView
    {
        public Action<int> RatingChangedAction { get; set; }

        protected override int Space => 30;

        protected override string StarPath => "Images/Icons/bigicon-star";

        /// <summary>
        /// Resizes every star, then TrimSize recomputes the view size from the new star size and
        /// the wider Space.
        /// </summary>
        public void SetIconSize(Vector2 size)
        {
            for (int i = 0; i < MaxRating; i++)
            {
                GetStarImage(i).Size = size;
            }
            TrimSize();
        }

        /// <summary>
        /// Filled in Initialize with one button per star, in child order.
        /// </summary>
        public Button[] Buttons { get; private set; } = new Button[MaxRating];
        
        protected override void Initialize()
        {
            base.Initialize();

            //Add buttons on stars
            for (var i = 0; i < MaxRating; i++)
            {
                var image = GetStarImage(i);

                image.SetCornerRadius(image.Height / 2f);
                image.AddComponent<MouseOverPointer>();
                
                var button = image.AddComponent<Button>();
                // Listeners run in the order they were added, so the callback gets the new rating
                // before the stars are recolored; clicking the third star reports 3.
                button.onClick.AddListener(() => RatingChangedAction?.Invoke(GetIndex(image.transform) + 1));
                button.onClick.AddListener(() => SetRating(GetIndex(image.transform) + 1));
                button.name = $"ratebutton_{i + 1}";
                button.AddAddressableButtonAnalytics();

                Buttons[i] = button;
            }
        }

        /// <summary>
        /// Returns t's index among this view's direct children, or -1 if t is not one of them.
        /// </summary>
        private int GetIndex(Transform t)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) == t)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
