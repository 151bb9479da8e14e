/*
 * Adds two extensions to a SimpleButton. SimpleButtonNotification creates a count badge on Awake
 * and places it during layout, just after the trimmed label, or at the button's midpoint when the
 * label has no width. SimpleButtonSpinner creates a hidden spinner image and shows or hides it
 * from the button's async task start and finish events. While the spinner is shown, it rotates
 * every frame and the hover colors hide the button's text and icon. Disabling or destroying the
 * spinner component also hides it.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Buttons
{
    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonNotification : SimpleButtonExtension
    {
        protected ButtonNotificationView notificationView;

        public Vector2 Size
        {
            get => notificationView.Size;
            set => notificationView.Size = value;
        }

        protected override void Awake()
        {
            base.Awake();
            notificationView = UIRect.Create<ButtonNotificationView>(transform);
            notificationView.name = "notificationView";
        }

        public void SetNotificationCount(int notificationCount = 0)
        {
            notificationView.SetNotificationCount(notificationCount);
            // Flags the badge for relayout after its count changes.
            notificationView.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The label gives up the badge's width; for example, a 120-wide label and a 30-wide
            // badge leave 90.
            float labelWidth = SimpleButton.Label.Width - notificationView.Width;
            SimpleButton.Label.TrimSize(labelWidth);
            if (SimpleButton.Label.Width > 0)
            {
                notificationView.CenterY = SimpleButton.Label.CenterY;
                notificationView.Left = SimpleButton.Label.Right;
            }
            else
            {
                // When the label trims to zero width, the badge's bottom edge and left edge are
                // placed at the button's middle.
                notificationView.Bottom = SimpleButton.Height * 0.5f;
                notificationView.Left = SimpleButton.Width * 0.5f;
            }
        }
    }

    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonSpinner : SimpleButtonExtension
    {
        /// <summary>
        /// 0.5 rotations per second is 180 degrees per second; a 1/60 s frame turns the icon by -3
        /// degrees.
        /// </summary>
        private float RotationsPerSecond { get; set; } = 0.5f;

        private UIImage spinnerIcon;

        public Color Color
        {
            get => spinnerIcon.Color;
            set => spinnerIcon.Color = value;
        }
        
        protected override void Awake()
        {
            base.Awake();

            spinnerIcon = UIRect.Create<UIImage>(this.transform, "spinnerIcon");
            spinnerIcon.Sprite = Resources.Load<Sprite>("Images/Design3/icon-button_spinner");
            spinnerIcon.Size = new Vector2(56, 56);
            // A centered pivot makes the icon spin about its middle.
            spinnerIcon.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            spinnerIcon.Active = false;

            SimpleButton.OnAsyncTaskStart += Activate;
            SimpleButton.OnAsyncTaskFinish += Deactivate;

            // HoverColors may return null when that extension is absent, hence the
            // null-conditional call.
            SimpleButtonExtensions.HoverColors(SimpleButton)?.RefreshColors();
        }

        private void Update()
        {
            if (!spinnerIcon.Active)
            {
                return;
            }
            // Re-centered every frame so it follows changes to the button's size while spinning.
            spinnerIcon.Center = SimpleButton.Size / 2f;
            spinnerIcon.transform.Rotate(new Vector3(0f, 0f, Time.deltaTime * RotationsPerSecond*-360), Space.Self);
        }

        private void OnDisable()
        {
            // Makes sure the text and icon are shown again if the component is disabled in the
            // middle of a task.
            Deactivate();
        }

        private void OnDestroy()
        {
            Deactivate();
        }

        public void Activate()
        {
            // The guard makes Activate idempotent, so a repeated start event does not reapply the
            // hover state.
            if (spinnerIcon.Active)
            {
                return;
            }
            spinnerIcon.Active = true;

            // Hide text and icon
            var hoverColors = SimpleButtonExtensions.HoverColors(SimpleButton);
            if (hoverColors != null)
            {
                hoverColors.HideTextAndIcon = true;
            }
        }

        public void Deactivate()
        {
            // Returns early when already hidden, so OnDisable followed by OnDestroy changes the
            // hover colors only once.
            if (!spinnerIcon.Active)
            {
                return;
            }
            spinnerIcon.Active = false;

            var hoverColors = SimpleButtonExtensions.HoverColors(SimpleButton);
            if (hoverColors != null)
            {
                hoverColors.HideTextAndIcon = false;
            }
        }
    }
}
