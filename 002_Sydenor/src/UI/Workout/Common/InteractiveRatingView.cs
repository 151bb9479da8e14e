/*
 * Makes the five rating icons clickable by giving each one a Button and a MouseOverPointer. A
 * click reports the new rating to RatingChangedAction and then shows it.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common
{
    public class InteractiveRatingView : RatingView
    {
        public Action<int> RatingChangedAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            for (var i = 0; i < 5; i++)
            {
                var icon = GetIcon(i);

                
                var buttonComponent = icon.AddComponent<Button>();
                var pointerComponent = icon.AddComponent<MouseOverPointer>();

                buttonComponent.onClick.AddListener(() =>
                {
                    // The rating is the icon's child index plus one, so the icons must be direct
                    // children of this view, in order. An icon that is not found gives -1, which
                    // becomes a rating of 0.
                    RatingChangedAction?.Invoke(GetIndex(icon.transform) + 1);
                    SetRating(GetIndex(icon.transform) + 1);
                });
            }
        }

        private int GetIndex(Transform t)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) == t)
                    return i;
            }

            return -1;
        }
    }
}
