/*
 * Maps the BFF response enums for event type, event status and connection limitation onto the
 * app's own model enums through extension methods. Each mapping is a one-to-one switch that throws
 * ArgumentOutOfRangeException for any value it has no case for. Adding a member to a source enum
 * therefore needs a matching case here.
 */
using System;
using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Settings;


namespace Sydenor.Backend.Event.Api
{
    public static class EventsConverter
    {
        /// <summary>
        /// SelfPacedGPS is mapped here, while the response deserializer accepts only Race and
        /// GroupRide payloads.
        /// </summary>
        public static Model.EventType ToEventType(this ArApp.Bff.Model.Response.EventType type)
        {
            switch (type)
            {
                case ArApp.Bff.Model.Response.EventType.Race:
                    return Model.EventType.Race;
                case ArApp.Bff.Model.Response.EventType.GroupRide:
                    return Model.EventType.GroupRide;
                case ArApp.Bff.Model.Response.EventType.SelfPacedGPS:
                    return Model.EventType.SelfPacedGPS;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }


        public static Model.EventStatus ToEventStatus(this ArApp.Bff.Model.Response.EventStatus status)
        {
            switch (status)
            {
                case ArApp.Bff.Model.Response.EventStatus.Upcoming:
                    return Model.EventStatus.Upcoming;
                case ArApp.Bff.Model.Response.EventStatus.WarmUp:
                    return Model.EventStatus.WarmUp;
                case ArApp.Bff.Model.Response.EventStatus.Active:
                    return Model.EventStatus.Active;
                case ArApp.Bff.Model.Response.EventStatus.Finished:
                    return Model.EventStatus.Finished;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status));
            }
        }


        public static ConnectionLimitationStatus ToConnectionLimitation(this EventConnectionLimitationStatus connectionLimitation)
        {
            ConnectionLimitationStatus result;
            switch (connectionLimitation)
            {
                case EventConnectionLimitationStatus.None:
                    result = ConnectionLimitationStatus.None;
                    break;
                case EventConnectionLimitationStatus.Partial:
                    result = ConnectionLimitationStatus.Partial;
                    break;
                case EventConnectionLimitationStatus.Full:
                    // Full maps to Connected rather than to a member of the same name, while None
                    // and Partial keep their names.
                    result = ConnectionLimitationStatus.Connected;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(connectionLimitation),
                        connectionLimitation,
                        $"Unsupported connection limitation: {connectionLimitation}"
                    );
            }

            // The configured override replaces the mapped value only after the switch has run, so
            // an unsupported input still throws even when an override is set. For example, with
            // the override set to None, an input of Full returns None.
            if (AppConfig.FakeMultiplayerConnectionLimitation != null)
            {
                result = AppConfig.FakeMultiplayerConnectionLimitation.GetValueOrDefault();
            }

            return result;
        }
    }
}
