using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    /// <summary>
    /// A value moving from one end to the other over a duration in seconds from its creation, read
    /// each frame with GetValue. The completion runs once, at the first read after the end.
    /// </summary>
    public abstract class ValueAnimation<T>
    {
        private readonly float startTime = Time.time;
        private readonly float duration;
        private Action onFinished;

        protected ValueAnimation(T from, T to, float duration, Action onFinished)
        {
            From = from;
            To = to;
            this.duration = duration;
            this.onFinished = onFinished;
        }

        public T From { get; }

        public T To { get; private set; }

        /// <summary> The end value; changing it keeps the timing and redirects the rest of the move. </summary>
        public T TargetValue { get => To; set => To = value; }

        public float RemainingTime => Mathf.Max(0, startTime + duration - Time.time);

        public bool IsFinished => Progress >= 1;

        private float Progress => duration <= 0 ? 1 : Mathf.Clamp01((Time.time - startTime) / duration);

        public T GetValue()
        {
            var progress = Progress;
            if (progress >= 1 && onFinished != null)
            {
                var finished = onFinished;
                onFinished = null;
                finished();
            }
            return Interpolate(progress);
        }

        public void UpdateTargetValue(T value) => To = value;

        protected abstract T Interpolate(float progress);
    }

    public class FloatAnimation : ValueAnimation<float>
    {
        public FloatAnimation(float from, float to, float duration, Action onFinished = null) : base(from, to, duration, onFinished)
        {
        }

        protected override float Interpolate(float progress) => Mathf.Lerp(From, To, progress);
    }

    public class QuaternionAnimation : ValueAnimation<Quaternion>
    {
        public QuaternionAnimation(Quaternion from, Quaternion to, float duration, Action onFinished = null) : base(from, to, duration, onFinished)
        {
        }

        protected override Quaternion Interpolate(float progress) => Quaternion.Slerp(From, To, progress);
    }
}
