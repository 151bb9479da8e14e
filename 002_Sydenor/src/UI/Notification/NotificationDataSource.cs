/*
 * Feeds the notification side panel list. It keeps loaded notifications in arrival order, creates
 * NotificationView rows wired to the controller and fills rows by index. The controller appends
 * pages and updates single entries by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.SidePanelScreen;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Notification
{
    public class NotificationDataSource : IListSidePanelDataSource
    {
        public Action NeedsUpdateNavigation { get; set; }

        /// <summary>
        /// Pages are appended as they arrive. Ids are not de-duplicated.
        /// </summary>
        private readonly List<Backend.Notification.Model.Notification> data = new List<Backend.Notification.Model.Notification>();
        private readonly NotificationController controller;

        public NotificationDataSource(NotificationController controller)
        {
            this.controller = controller;
        }

        public void AddData(IEnumerable<Backend.Notification.Model.Notification> newData)
        {
            data.AddRange(newData);
        }

        public UIRect CreateItem(Transform transform)
        {
            var view = UIRect.Create<NotificationView>(transform);
            view.Controller = controller;
            // The handler is read when the row invokes it, so a handler assigned after the row was
            // created still receives the call.
            view.NeedsNavigationUpdate = () => NeedsUpdateNavigation?.Invoke();

            return view;
        }

        public void SetData(UIRect item, int index)
        {
            // An index past the loaded data leaves the row unchanged. Items that aren't
            // NotificationView are ignored.
            if (data.Count <= index)
            {
                return;
            }

            (item as NotificationView)?.Set(data[index]);
        }

        public int GetItemCount()
        {
            return data.Count;
        }

        public float MaxItemHeight(int index)
        {
            // Unlike SetData, this does no bounds check on index.
            return NotificationView.MaxItemHeight(data[index]);
        }

        public void UpdateData(string notificationId, Action<Backend.Notification.Model.Notification> updateFunc)
        {
            // Only the first entry with a matching id is updated. An unknown id is a no-op.
            var notificationTeaser = data.FirstOrDefault(n => n.Id == notificationId);
            if (notificationTeaser != null)
            {
                updateFunc.Invoke(notificationTeaser);
            }
        }
    }
}
