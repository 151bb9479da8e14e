/*
 * Turns a SimpleButton into a timed button. A circular countdown view sits over the button's icon,
 * and when time runs out it calls CustomAction or, without one, fires the button's onClick as if
 * it were clicked. The nested view holds the timeout and the remaining time, lowers the remaining
 * time each frame unless paused, and redraws a radial fill and a whole-second label. SetTimedClick
 * starts a countdown; until it is called, remaining is zero and Update does nothing. Hover colors
 * set the color of both label and fill.
 */
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Buttons
{
    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonCountDown : SimpleButtonExtension
    {
        private CountdownView view;
        public Action CustomAction { get; set; }

        public void SetTimedClick(TimeSpan time)
        {
            this.view.SetTimedClick(time);
        }

        public bool Paused
        {
            get => this.view.Paused;
            set => this.view.Paused = value;
        }

        public Color Color
        {
            get => this.view.Color;
            set => this.view.Color = value;
        }

        protected override void Awake()
        {
            base.Awake();
            // LayoutChildren centers the countdown on this image, which is why it is given a
            // sprite and forced active.
            this.SimpleButton.Image.Sprite = Resources.Load<Sprite>("Images/Design3/Dialogs/void");
            this.SimpleButton.Image.Active = true;

            this.view = UIRect.Create<CountdownView>(this.transform, "countdownView");
            this.view.Ding = this.OnDing;

            // Refreshes any existing hover colors so the new view is colored at once.
            this.SimpleButton.HoverColors(false)?.RefreshColors();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed 54 by 54 size whatever the button size is.
            this.view.Size = new Vector2(54, 54);
            this.view.Center = this.SimpleButton.Image.Center;
        }

        private void OnDing()
        {
            if (this.CustomAction != null)
            {
                this.CustomAction();
            }
            else
            {
                // Invoking onClick runs every listener, including SimpleButton.Clicked, so Action
                // and AsyncAction fire as on a real click.
                this.SimpleButton.ButtonComponent.onClick.Invoke();
            }
        }

        private class CountdownView : UIView
        {
            private const string CountdownBackground = "Images/Backgrounds/countdown_background_white";

            private UILabel countdownLabel;
            private UIImage countdownBackground;
            /// <summary>
            /// Total duration and time left; the fill ratio is their quotient, and remaining only
            /// counts down to zero.
            /// </summary>
            private TimeSpan timeout;
            private TimeSpan remaining;

            public bool Paused;

            public Action Ding;

            public Color Color
            {
                get => this.countdownLabel.Color;
                set
                {
                    this.countdownLabel.Color = value;
                    this.countdownBackground.Color = value;
                }
            }

            protected override void Initialize()
            {
                base.Initialize();

                // The radius is half the height at initialization; later size changes in
                // LayoutChildren do not update it.
                this.SetCornerRadius(this.Height / 2);

                this.countdownBackground = UIRect.Create<UIImage>(this.transform, "countdownBackground");
                this.countdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
                // Radial fill from the top, counter-clockwise; FillAmount drains from 1 to 0 as
                // time passes.
                this.countdownBackground.ImageType = Image.Type.Filled;
                this.countdownBackground.FillMethod = Image.FillMethod.Radial360;
                this.countdownBackground.ImageComponent.fillOrigin = (int)Image.Origin360.Top;
                this.countdownBackground.ImageComponent.fillClockwise = false;

                this.countdownLabel = LabelFactory.Design3.Create(this.transform, "countdownLabel",
                    LabelStyles.Text28Bold,
                    Colors.Design3.Text.Default,
                    "-");
            }

            protected override void LayoutChildren()
            {
                base.LayoutChildren();

                this.countdownBackground.Size = this.Size;
                this.countdownBackground.Position = Vector2.zero;

                // Trimming before centering keeps the label centered as the digit count changes,
                // e.g. from 10 to 9.
                this.countdownLabel.TrimWidth();
                this.countdownLabel.Center = this.Size / 2;
            }

            public void UpdateLabel(float fillRatio, string text)
            {
                this.countdownBackground.FillAmount = fillRatio;
                this.countdownLabel.Text = text;
                this.NeedsLayoutChildren = true;
            }

            public void SetTimedClick(TimeSpan time)
            {
                this.timeout = time;
                this.remaining = time;

                // Rounding up means 2.5 s shows 3, so 0 appears only when time is up; the fill
                // starts full.
                this.UpdateLabel(1, Mathf.CeilToInt((float)this.timeout.TotalSeconds).ToString());
            }

            protected override void Update()
            {
                base.Update();

                // Zero remaining means finished or never started, so Ding fires only once per
                // SetTimedClick.
                if (this.remaining.TotalMilliseconds <= 0)
                {
                    return;
                }

                if (this.Paused)
                {
                    return;
                }

                // Uses scaled frame time, so the countdown slows or stops with Time.timeScale.
                this.remaining -= TimeSpan.FromSeconds(Time.deltaTime);

                if (this.remaining.TotalMilliseconds <= 0)
                {
                    // Clamping to zero empties the fill exactly and makes later frames take the
                    // early return; Ding runs before this frame's redraw.
                    this.remaining = new TimeSpan(0);
                    this.Ding?.Invoke();
                }

                // E.g. a 10 s timeout with 2.4 s left gives fill 0.24 and label 3. A zero timeout
                // never reaches here, because remaining then starts at zero.
                var fillRatio = (float)(this.remaining.TotalMilliseconds / this.timeout.TotalMilliseconds);
                var text = Mathf.CeilToInt((float)this.remaining.TotalSeconds).ToString();
                this.UpdateLabel(fillRatio, text);
            }
        }
    }
}
