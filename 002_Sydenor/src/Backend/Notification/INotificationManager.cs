/*
 * Pages notifications, marks them seen and records impressions. GetNotificationCenterAsync selects
 * by a createdBefore cutoff plus RequestPagination and may return null. The type is written
 * Model.Notification because, inside this namespace, a bare Notification would name the namespace
 * itself. Seen marking takes a batch of ids; an impression applies to one id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Notification
{
    public interface INotificationManager
    {
        int UnseenNotificationsCount { get; }
        Task<List<Model.Notification>?> GetNotificationCenterAsync(DateTime createdBefore, RequestPagination pagination, CancellationToken ct = default);
        Task SetNotificationsAsSeenAsync(string[] notificationIds, CancellationToken ct = default);
        Task SetNotificationImpressionAsync(string notificationId, NotificationImpression impression, CancellationToken ct = default);
    }
}
