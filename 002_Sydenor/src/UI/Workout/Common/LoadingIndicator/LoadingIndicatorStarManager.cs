/*
 * Moves two stars to random heights whenever the clip fires its event. Awake adds a
 * RandomizePosition event at time 0 only when the clip has no events, so later instances sharing
 * the clip add no duplicates.
 */
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class LoadingIndicatorStarManager : MonoBehaviour
    {
        public Animation Animation;
        public Transform Star1;
        public Transform Star2;

        void Awake()
        {
            if (Animation.clip.events.Length == 0)
            {
                AnimationEvent animationEvent = new AnimationEvent();
                animationEvent.functionName = "RandomizePosition";
                Animation.clip.AddEvent(animationEvent);
            }
        }

        public void RandomizePosition()
        {
            // Integer overload: y becomes a whole number from -110 to 125, and x is kept.
            Star1.localPosition = new Vector3(Star1.localPosition.x, Random.Range(-110, 126), 0);
            Star2.localPosition = new Vector3(Star2.localPosition.x, Random.Range(-110, 126), 0);
        }
    }
}
