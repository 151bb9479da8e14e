/*
 * Queues notifications and drives the view from Update. When the timer runs out, a shown
 * notification is hidden; otherwise the next queued item is shown and the timer is set to its show
 * time. After a hide, the timer becomes a 2 second gap if more items wait, or zero if none do.
 */
using System.Linq;

using PeldaRia;

using PeldaRia.UI.Controller;

using UnityEngine;

namespace Sydenor.UI.Training.Notifications
{
    public class TrainingNotificationViewController : ViewController
    {
        public const float DefaultShowTime = 5f;

        private const float WaitTime = 2f;
        private float timeRemaining;

        private readonly System.Collections.Generic.Queue<INotificationData> queue = new System.Collections.Generic.Queue<INotificationData>();
        private TrainingNotificationView view;

        private INotificationData currentShowingNotification;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TrainingNotificationView>();
        }

        public void Update() 
        {
            // With an empty queue and nothing shown (or only a notification being hidden) there is
            // no work, so the timer does not count down.
            bool haveWork = queue.Count > 0
                || (view != null && view.IsNotificationShown && !view.HidingStarted);

            if (!haveWork)
            {
                return;
            }

            if (timeRemaining > 0)
            {
                timeRemaining -= Time.deltaTime;
                return;
            }
            
            if (view.IsNotificationShown)
            {
                view.HideNotification();
                currentShowingNotification = null;
                timeRemaining = queue.Count > 0 ? WaitTime : 0;
                return;
            }

            currentShowingNotification = queue.Dequeue();
            view.ShowNotification(currentShowingNotification);

            // Show times below 1 second fall back to the default: 0.5 becomes 5 seconds, while 3
            // stays 3.
            if (currentShowingNotification.ShowTime == 0 || currentShowingNotification.ShowTime < 1)
            {
                timeRemaining = DefaultShowTime;
            }
            else
            {
                timeRemaining = currentShowingNotification.ShowTime;
            }
        }

        /// <summary>
        /// Ignored if Awake found no view or the data is null. With allowDuplicates false, data
        /// whose exact runtime type is already showing or queued is dropped; subclasses of that
        /// type do not count.
        /// </summary>
        public void AddNotification(INotificationData data, bool allowDuplicates = true)
        {
            if (view == null || data == null)
            {
                return;
            }
            if (allowDuplicates || !ContainsDuplicates(data))
            {
                queue.Enqueue(data);
            }
        }
        
        private bool ContainsDuplicates(INotificationData data)
        {
            var notificationType = data.GetType();
            
            if (currentShowingNotification != null && currentShowingNotification.GetType().Equals(notificationType))
            {
                return true;
            }
            
            if (queue.Any(d => d.GetType().Equals(notificationType)))
            {
                return true;
            }

            return false;
        }
    }
}
