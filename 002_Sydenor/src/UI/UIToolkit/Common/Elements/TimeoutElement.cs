using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// Countdown for dialogs that act on their own after a while: shows the seconds left and a
    /// shrinking bar, and runs TimeoutAction once when the time is up. A paused countdown keeps
    /// its remaining time.
    /// </summary>
    public class TimeoutElement : VisualElement
    {
        public const string UssClassName = "timeout-element";
        private const long TickMs = 100;

        private readonly Label secondsLabel;
        private readonly VisualElement bar;
        private TimeSpan duration;
        private TimeSpan remaining;
        private bool running;
        private Action<TimeSpan> onTick;

        public TimeoutElement()
        {
            AddToClassList(UssClassName);
            bar = new VisualElement { name = "TimeoutBar", pickingMode = PickingMode.Ignore };
            bar.AddToClassList(UssClassName + "__bar");
            secondsLabel = new Label { name = "TimeoutSeconds", pickingMode = PickingMode.Ignore };
            secondsLabel.AddToClassList(UssClassName + "__seconds");
            Add(bar);
            Add(secondsLabel);
            schedule.Execute(Tick).Every(TickMs);
        }

        public Action TimeoutAction { get; private set; }

        public TimeSpan Remaining => remaining;

        /// <summary>
        /// Starts the countdown from the full duration; onTick gets the time left on each update.
        /// </summary>
        public void Set(TimeSpan timeout, Action timeoutAction, Action<TimeSpan> onTick = null)
        {
            duration = timeout;
            remaining = timeout;
            TimeoutAction = timeoutAction;
            this.onTick = onTick;
            running = true;
            Refresh();
        }

        public void Pause() => running = false;

        public void Resume() => running = TimeoutAction != null && remaining > TimeSpan.Zero;

        private void Tick(TimerState timer)
        {
            if (!running || panel == null)
            {
                return;
            }
            remaining -= TimeSpan.FromMilliseconds(timer.deltaTime);
            if (remaining <= TimeSpan.Zero)
            {
                remaining = TimeSpan.Zero;
                running = false;
                Refresh();
                TimeoutAction?.Invoke();
                return;
            }
            Refresh();
        }

        private void Refresh()
        {
            secondsLabel.text = Mathf.CeilToInt((float)remaining.TotalSeconds).ToString();
            var fraction = duration > TimeSpan.Zero ? (float)(remaining.TotalMilliseconds / duration.TotalMilliseconds) : 0f;
            bar.style.width = new Length(fraction * 100f, LengthUnit.Percent);
            onTick?.Invoke(remaining);
        }

        public new class UxmlFactory : UxmlFactory<TimeoutElement, UxmlTraits>
        {
        }
    }
}
