/*
 * Turns four server calls into app messages on the event aggregator and reports connection state
 * changes the same way. BaseSignalRHub calls RegisterIncomingMessages after every successful
 * connect, so each handler is attached to the current connection. Every handler follows the same
 * path: an optional debug log of the payload as JSON, then building one or more messages and
 * publishing them on a background thread. Any exception is logged rather than allowed to leave the
 * SignalR callback.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.FeatureFlags.Messages;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.ContentUpdated;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FeatureFlagChanged;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FriendStatusUpdated;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent
{
    public class ServerEventHub : BaseSignalRHub
    {
        public ServerEventHub(ISignalRProvider signalRProvider, IEventAggregator messenger) : base(signalRProvider,
            messenger)
        {
        }

        protected override void RegisterIncomingMessages()
        {
            // EntityUpdate payloads go through ServerEventMessageFactory, which throws for unknown
            // names; that lands in the catch below and the payload is dropped.
            SignalRProvider.On<EntityUpdateMessageData>("EntityUpdate", data =>
            {
                if (Debug)
                {
                    // The {Name} and {Data} placeholders pass through EnhanceLog untouched,
                    // because string.Format does not parse braces inside an argument, so NLog
                    // fills them from the extra arguments.
                    Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Data:{Data}"), "EntityUpdate",
                        data.ToJSON());
                }

                try
                {
                    var message = ServerEventMessageFactory.CreateMessage(data);
                    if (message != null)
                    {
                        messenger?.PublishOnBackgroundThread(message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, EnhanceLog("Unable to process incoming message, Name:{Name}, Data:{Data}"),
                        "EntityUpdate", data.ToJSON());
                }
            });

            SignalRProvider.On<FriendStatusUpdatedMessageData>("FriendStatusUpdated", data =>
            {
                if (Debug)
                {
                    Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Data:{Data}"), "FriendStatusUpdated",
                        data.ToJSON());
                }

                try
                {
                    var message = ServerEventMessageFactory.CreateMessage(data);
                    if (message != null)
                    {
                        messenger?.PublishOnBackgroundThread(message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, EnhanceLog("Unable to process incoming message, Name:{Name}, Data:{Data}"),
                        "FriendStatusUpdated", data.ToJSON());
                }
            });

            SignalRProvider.On<ContentUpdatedMessageData>("ContentUpdated", data =>
            {
                if (Debug)
                {
                    Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Data:{Data}"), "ContentUpdated",
                        data.ToJSON());
                }

                try
                {
                    // Each address becomes its own ContainerUpdatedMessage with cache omission
                    // set. If building one throws, the loop stops, and the messages for earlier
                    // addresses have already been published.
                    foreach (var address in data.Addresses)
                    {
                        var containerAddress = new ContentContainerAddress(address);
                        messenger?.PublishOnBackgroundThread(new ContainerUpdatedMessage(containerAddress.WithCacheOmit(true)));
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, EnhanceLog("Unable to process incoming message, Name:{Name}, Data:{Data}"),
                        "ContentUpdated", data.ToJSON());
                }
            });

            SignalRProvider.On<FeatureFlagChangedMessageData>("FeatureFlagChanged", data =>
            {
                if (Debug)
                {
                    Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Data:{Data}"), "FeatureFlagChanged",
                        data.ToJSON());
                }

                try
                {
                    // The flag key is logged at Info level even when debug logging is off.
                    Log.Info(EnhanceLog("Feature flag changed received, FlagKey:{FlagKey}"), data.FlagKey);
                    messenger?.PublishOnBackgroundThread(new FeatureFlagUpdateReceivedMessage(data.FlagKey));
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, EnhanceLog("Unable to process incoming message, Name:{Name}, Data:{Data}"),
                        "FeatureFlagChanged", data.ToJSON());
                }
            });
        }

        /// <summary>
        /// Runs for every provider state event, including errors and reconnects, and publishes the
        /// provider state as read at that moment.
        /// </summary>
        protected override void OnHubConnectionStateChanged()
        {
            messenger.PublishOnBackgroundThread(new ServerEventHubStateChangedMessage(HubConnectionState));
        }
    }
}
