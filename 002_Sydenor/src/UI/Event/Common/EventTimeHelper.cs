/*
 * Builds the localized status text for an event from its start time, status and type, and shifts a
 * start time by the offset a server time provider reports. Both members are static and share only
 * the logger. SyncStartTimeAsync returns the unchanged time when the provider is null or anything
 * in the try block throws.
 */
using System;
using NLog;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.UI.Common.Formatting;
using PeldaRia.Logging;
using Caliburn.Micro;

namespace Sydenor.UI.Event.Common
{
    public static class EventTimeHelper
    {
        public static string GetEventTimeStatusText(DateTime startTime, EventStatus status, EventType eventType)
        {
            var now = DateTime.UtcNow;

            // A start in the future wins over the status check, so the countdown label with the
            // abbreviated remaining gap is shown first.
            if (startTime > now)
                return I18n.Get("EventTileViewEventStartsInLabel", TimeTextHelper.Abbreviate(startTime - now));

            if (status == EventStatus.Finished)
                return I18n.Get("EventTileViewEventEndedLabel");

            // Started events that are not finished show elapsed time; only Race and GroupRide are
            // handled, and any other type throws.
            return eventType switch
            {
                EventType.Race => I18n.Get("EventTileViewAlreadyRacingLabel", TimeTextHelper.Abbreviate(now - startTime)),
                EventType.GroupRide => I18n.Get("EventTileViewAlreadyRidingLabel", TimeTextHelper.Abbreviate(now - startTime)),
                _ => throw new ArgumentOutOfRangeException(nameof(eventType), $"Unsupported event type: {eventType}"),
            };
        }

        public static DateTime SyncStartTimeAsync(DateTime originalStartTime)
        {
            try
            {
                // Resolving the provider sits inside the try, so a resolution failure is logged
                // and gives the original time, just as a null provider does.
                var timeProvider = IoC.Get<IServerDateTimeProvider>();
                if (timeProvider == null)
                    return originalStartTime;

                double timeSinceServer = timeProvider.GetServerTimeSince(DateTimeUtils.Now);
                // The value is treated as seconds and subtracted, so 5 turns 10:00:00 into
                // 09:59:55 and -5 turns it into 10:00:05.
                return originalStartTime.AddSeconds(-timeSinceServer);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to sync dashboard event start time");
                return originalStartTime;
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
