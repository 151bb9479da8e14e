/*
 * Hosts one notification at a time. ShowNotification destroys any previous content view, creates
 * one chosen by the data's runtime type and sizes this rect from it. It then grows the content
 * from a zero-size point near the centre to a full-height square, and then to the whole rect.
 * Hiding runs the same phases backwards and destroys the view at the end. Each animation callback
 * first checks that the content view is still the one it began with, so a view replaced
 * mid-animation never drives the new one. The attached TrainingNotificationViewController decides
 * when to show and hide.
 */
using System;

using Caliburn.Micro;

using UnityEngine;

using PeldaRia.UI;

using Sydenor.UI.Training.Notifications.Basic;
using Sydenor.UI.Training.Notifications.LiveSegment;

namespace Sydenor.UI.Training.Notifications
{
    public class TrainingNotificationView : UIRect
    {
        public const float AnimationPhaseDuration = 0.5f;
        private const string DefaultImageUrl = "Images/Workouts/Icons/sydenor-placeholder";
        
        public NotificationContentViewBase ContentView { get; private set; }
        public bool HidingStarted { get; private set; }

        public bool IsNotificationShown => ContentView != null && ContentView.Active;
        public Action NotificationShowed { get; set; }
        public TrainingNotificationViewController Controller { get; set; }

        /// <summary>
        /// Start and end point: zero size, placed at the rect's centre minus 7.5 on each axis.
        /// </summary>
        private NotificationPhase Phase0 => new NotificationPhase(Size / 2 - Vector2.one * 7.5f, Vector2.zero);
        /// <summary>
        /// Middle step: a Height-by-Height square centred horizontally; a 600x100 rect puts it at
        /// (250, 0).
        /// </summary>
        private NotificationPhase Phase1 => new NotificationPhase(new Vector2((Width - Height) / 2, 0), Vector2.one * Height);
        private NotificationPhase Phase2 => new NotificationPhase(Vector2.zero, Size);

        protected override void Awake()
        {
            base.Awake();
            // The controller finds this view through GetComponent in its own Awake.
            Controller = AddComponent<TrainingNotificationViewController>();
        }

        public void ShowNotification(INotificationData data)
        {
            CreateNotificationView(data);
            SetPreferredSize();
            ShowAnimation();
        }

        public void HideNotification()
        {
            HideAnimation();
        }

        private void CreateNotificationView(INotificationData data)
        {
            DestroyNotificationView();
            // Reset because callbacks from a destroyed view's hide return early and would never
            // clear the flag.
            HidingStarted = false;
            ContentView = data switch
            {
                BasicNotificationData _ => Create<BasicNotificationContentView>(transform, "ContentView"),
                LiveSegmentFinishedNotificationData _ => Create<LiveSegmentFinishedNotificationView>(transform, "ContentView"),
                LiveSegmentIntroductionNotificationData _ => Create<LiveSegmentIntroductionNotificationView>(transform, "ContentView"),
                _ => null
            };

            // Unknown data leaves no content view, so the sizing and show steps that follow return
            // early.
            if (ContentView == null)
            {
                log.Warn("Creation of notification with unknown notification data!");
                return;
            }

            // Kept inactive because ShowAnimation does nothing if the view already counts as
            // shown.
            ContentView.Active = false;
            ContentView.Set(data);
        }

        private void DestroyNotificationView()
        {
            if (ContentView == null)
            {
                return;
            }

            Destroy(ContentView.gameObject);
            ContentView = null;
        }

        private void SetPreferredSize()
        {
            if (ContentView == null)
            {
                return;
            }
            ContentView.SetPreferredSizes();

            var size = ContentView.GetParentPreferredSize();
            Width = size.x;
            Height = size.y;
            LayoutChildren();
        }

        private void ShowAnimation()
        {
            if (ContentView == null || IsNotificationShown)
            {
                return;
            }

            // Draws the notification above its siblings.
            SetAsLastSibling();
            NotificationShowed?.Invoke();
            ContentView.Active = true;
            ContentView.Size = Phase0.Size;
            ContentView.Position = Phase0.Position;
            // Captured so that the callback can tell whether the notification was replaced
            // meanwhile.
            var view = ContentView;
            AnimationPhase(Phase1, AnimationPhaseDuration, () =>
            {
                if (ContentView != view)
                {
                    return;
                }
                AnimationPhase(Phase2, AnimationPhaseDuration);
            });
        }

        private void HideAnimation()
        {
            if (ContentView == null || !IsNotificationShown || HidingStarted)
            {
                return;
            }

            // Set before animating so that repeated hide calls are ignored and the controller
            // stops counting this notification as pending work.
            HidingStarted = true;
            var view = ContentView;
            AnimationPhase(Phase1, AnimationPhaseDuration, () =>
            {
                if (ContentView != view)
                {
                    return;
                }
                AnimationPhase(Phase0, AnimationPhaseDuration, () =>
                {
                    if (ContentView != view)
                    {
                        return;
                    }
                    ContentView.Active = false;
                    HidingStarted = false;
                    DestroyNotificationView();
                });
            });
        }

        /// <summary>
        /// Size and position animate over the same duration; next is handed to the position
        /// animation, so it runs when that animation ends.
        /// </summary>
        public void AnimationPhase(NotificationPhase phase, float duration, Action next = null)
        {
            if (ContentView == null)
            {
                return;
            }

            ContentView.SetSizeAnimated(phase.Size, duration);
            ContentView.SetPositionAnimated(phase.Position, duration, next);
        }
    }
}
