/*
 * Runs a deep link through the app's path: the receiver, then DeepLinkProcessor with
 * SydenorDeepLinkResolver, then a message published on a Caliburn.Micro EventAggregator, then
 * Manager, and last UserDeepLinkResolver, which passes the message to the resolver for its type.
 * ShowRoute records the route ids that reach it, so the test can see which links got through.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Route.DeepLink;
using Sydenor.UI.Sys.UserDeepLink;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class DeepLinkProcessingTests
    {
        /// <summary>
        /// A link preset in LastReceivedDeepLink stands for one that arrived before the processor
        /// existed. Receive raises the event the way a new link would.
        /// </summary>
        private sealed class Receiver : IDeepLinkReceiver
        {
            public string LastReceivedDeepLink { get; set; }

            public event Action<string> DeepLinkReceived;

            public void Receive(string link)
            {
                LastReceivedDeepLink = link;
                DeepLinkReceived?.Invoke(link);
            }
        }

        private sealed class ShowRoute : DeepLinkMessageResolverBase<ShowRouteDeepLinkMessage>
        {
            public List<int> Routes { get; } = new List<int>();

            /// <summary>
            /// Records each route id that reaches it, so the test can count the links resolved.
            /// </summary>
            protected override void Resolve(ShowRouteDeepLinkMessage message) => Routes.Add(message.RouteId);
        }

        private sealed class Manager : IHandle<BaseSydenorDeepLinkMessage>
        {
            public UserDeepLinkResolver Resolver { get; init; }

            /// <summary>
            /// Receives every BaseSydenorDeepLinkMessage that the processor publishes and hands it
            /// to the resolver.
            /// </summary>
            public void Handle(BaseSydenorDeepLinkMessage message) => Resolver.Resolve(message);
        }

        [Fact]
        public void A_link_from_before_the_start_waits_once_and_links_of_no_action_or_without_their_id_are_refused()
        {
            var messenger = new EventAggregator();
            var showRoute = new ShowRoute();
            var manager = new Manager { Resolver = new UserDeepLinkResolver(new List<IDeeplinkMessageResolver> { showRoute }) };
            messenger.Subscribe(manager);
            var receiver = new Receiver { LastReceivedDeepLink = "com.sydenor://show-route?route-id=101" };
            var processor = new DeepLinkProcessor(receiver, new SydenorDeepLinkResolver(), messenger);

            Assert.True(processor.HasPendingDeepLink);
            Assert.True(processor.ProcessPendingDeepLink());
            // The pending link is consumed the first time it is processed, so a second call has
            // nothing to do and returns false.
            Assert.False(processor.ProcessPendingDeepLink());
            Assert.Equal(new[] { 101 }, showRoute.Routes);

            // Another scheme is not the app's; an action the resolver does not map is refused and not kept.
            receiver.Receive("https://example.com/show-route?route-id=102");
            Assert.False(processor.HasPendingDeepLink);
            receiver.Receive("com.sydenor://fly-to-the-moon");
            Assert.False(processor.ProcessPendingDeepLink());
            Assert.False(processor.HasPendingDeepLink);
            // show-route without its route-id is refused.
            Assert.False(processor.ProcessDeepLink(new Uri("com.sydenor://show-route")));
            // A mapped action with no resolver of its own is only logged.
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://extend-trial?campaign-id=1a2b")));
            // ShowRoute still holds only 101, so none of the later links reached it.
            Assert.Equal(new[] { 101 }, showRoute.Routes);
            // Two resolvers for the same message type are refused when the resolver is built.
            Assert.Throws<ArgumentException>(() => new UserDeepLinkResolver(new List<IDeeplinkMessageResolver> { new ShowRoute(), new ShowRoute() }));
        }
    }
}
