/*
 * Stacks toast notifications in one scaled container along the bottom of the controller's rect and
 * animates them into place. ShowToastNotification parents each toast under the container and
 * appends it to a list. Every change calls NeedsLayout, which destroys inactive toasts, resizes
 * and rescales the container and recenters the toasts at once. The vertical animation runs only
 * from PeriodicLayout every 0.35 seconds, and only while the flag set by NeedsLayout is pending,
 * so a burst of changes becomes one animated pass. HiResScreenDisplayed must be assigned before
 * any layout, because the scale reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using PeldaRia.Utils.Threading;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Common {

    public class ToastNotificationsController : MonoBehaviourWithLog {

        private const float DefaultMaxWidth = 1600;
        private const float BottomOffset = 24;
        private const float Spacing = 16;
        private const float ToastAnimationDuration = 0.3f;
        private const float ToastAnimationPeriod = 0.35f;

        /// <summary>
        /// This scale applies when HiResScreenDisplayed returns false, and is about 0.711.
        /// </summary>
        private readonly float lowResScreenScaleRatio = 1280f / 1800f;

        private UIRect notificationsRect;
        private bool needsLayout = true;
        private readonly List<ToastNotification> displayedNotifications = new();
        private Vector2 lastSize = Vector2.zero;

        public Func<bool> HiResScreenDisplayed;

        private float NotificationScale => (HiResScreenDisplayed()) ? 1 : lowResScreenScaleRatio;


        // Unity methods

        private void Awake() {
            notificationsRect = UIRect.Create<UIRect>(transform);
            notificationsRect.RectTransform.pivot = new Vector2(0.5f, 1f);
            // Starts at once and repeats every ToastAnimationPeriod. Animated layout happens only
            // here, never directly from NeedsLayout.
            InvokeRepeating(nameof(PeriodicLayout), 0, ToastAnimationPeriod);
        }

        private void Update() {
            if (displayedNotifications.Count == 0) return;
            UIScreen top = UIController.Instance.ScreensController.Top;
            if (top != null && (top.Size != lastSize)) {
                lastSize = top.Size;
                NeedsLayout();
            }
        }

        private void PeriodicLayout() {
            if (!needsLayout) return;
            LayoutNotificationsAnimation();
            needsLayout = false;
        }

        // public methods

        public void ShowToastNotification(ToastNotification notification, bool hideDuplicates = false) {
            if (hideDuplicates) {
                // With hideDuplicates set, every shown toast with the same text starts hiding, and
                // the new toast is still added.
                displayedNotifications.Where(m => m.Text == notification.Text).ForEach(x => x.Hide());
            }
            // Trims to the top screen's width, or 1600 when there is no top screen. NeedsLayout
            // then trims again to the container width less 80.
            notification.TrimSize(UIController.Instance.ScreensController.Top?.Width ?? DefaultMaxWidth);
            notification.Parent = notificationsRect.transform;
            notification.CenterX = notificationsRect.Width / 2;

            if (displayedNotifications.Count == 0) {
                notification.Top = BottomOffset;
            } else {
                notification.Top = displayedNotifications.Last().Bottom + BottomOffset;
            }

            displayedNotifications.Add(notification);
            NeedsLayout();
        }

        public void HideToastNotification(ToastNotification notification) {
            // The one-second fade starts only if no alpha animation is running, so repeated calls
            // do not restart it. When the fade ends, the toast turns inactive and the next
            // NeedsLayout destroys it.
            if (notification.GetAlphaAnimation() == null) {
                notification.SetAlphaAnimated(0, 1f, () => {
                    notification.Active = false;
                    NeedsLayout();
                });
            }

            NeedsLayout();
        }

        public void NeedsLayout() {
            needsLayout = true;
            RemoveInactiveNotifications();
            var rectTransform = GetComponent<RectTransform>();
            // The container is scaled down and widened by the same factor, so once scaled it spans
            // exactly the controller's width. For example, a width of 1280 at scale 0.711 gives a
            // container width of 1800.
            notificationsRect.Scale = Vector3.one * NotificationScale;
            notificationsRect.Size = new Vector2(rectTransform.rect.width / NotificationScale, 0);
            notificationsRect.CenterX = rectTransform.rect.width / 2f;
            notificationsRect.Bottom = rectTransform.rect.height - BottomOffset * NotificationScale;
            LayoutNotificationsImmediate();
        }
        
        // private methods

        private void RemoveInactiveNotifications() {
            // ToList copies the matches first, because removing from displayedNotifications while
            // enumerating it would throw.
            displayedNotifications.Where(m => !m.Active).ToList().ForEach(m => {
                displayedNotifications.Remove(m);
                Destroy(m.gameObject);
            });
        }

        private void LayoutNotificationsImmediate() {
            if (displayedNotifications.Count == 0) return;

            foreach (var notification in displayedNotifications.AsEnumerable().Reverse()) {
                notification.TrimSize(notificationsRect.Width - 80);
                notification.CenterX = notificationsRect.Width / 2f;
            }
        }

        private void LayoutNotificationsAnimation() {
            if (displayedNotifications.Count == 0) return;
            // Going newest first, each toast not hiding adds its height plus 16. For example, with
            // heights 60 (newest) and 40, the newest targets y = Height - 60 and the older one
            // targets y = Height - 116.
            float lastBottom = 0;

            foreach (var notification in displayedNotifications.AsEnumerable().Reverse()) {
                notification.SetPositionAnimated(new Vector2(notification.Position.x, notificationsRect.Height - lastBottom - notification.Height), ToastAnimationDuration);
                // A hiding toast still animates to its slot but takes no space, so the next toast
                // moves over it.
                if (!notification.IsHiding) {
                    lastBottom += notification.Height + Spacing;
                }
            }
        }
    }
}
