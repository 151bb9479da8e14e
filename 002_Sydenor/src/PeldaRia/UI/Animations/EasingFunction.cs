using UnityEngine;

namespace PeldaRia.UI.Animations
{
    /// <summary>
    /// Easing curves: each maps progress t from 0 to 1 onto 0 to 1.
    /// </summary>
    public static class EasingFunction
    {
        public enum Ease
        {
            EaseInOutSine
        }

        public static float Evaluate(Ease ease, float t) => ease switch
        {
            Ease.EaseInOutSine => -(Mathf.Cos(Mathf.PI * t) - 1) / 2,
            _ => t
        };
    }
}
