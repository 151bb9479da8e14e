/*
 * Checks EventManager against a fake events client: event detail and start list are read, a wrong
 * passphrase for a password-secured event is refused with error code "401" and changes nothing,
 * and the right passphrase registers the user. The fake keeps a rider list that grows only on a
 * successful registration and records every call name, so the test can count detail fetches. A
 * fixed clock and the basic cache builder are handed to the manager, which keeps what it fetched.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Client.Model.Exceptions;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Backend.Goals
{
    public class EventRegistrationTests
    {
        /// <summary>
        /// Returns one fixed instant from both methods, so no time passes for the manager during
        /// the test.
        /// </summary>
        private class Clock : ICurrentDateTimeProvider
        {
            public DateTime GetNow() => new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            public long UnixTimeMilliseconds() => new DateTimeOffset(GetNow()).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// registered sets IsUserRegistered and raises ParticipantsCount from 1 to 2, matching the
        /// rider added on registration.
        /// </summary>
        private static EventDetailContractData Detail(bool registered) => new EventDetailContractData
        {
            Id = "ev-club", EventId = "ev-club", Title = "Club Night Race", IsPasswordSecured = true, IsRegistrable = true,
            IsUserRegistered = registered, ParticipantsCount = registered ? 2 : 1, Route = new EventRouteData { Id = 1, SimplifiedGeometryPoints = new List<RouteGeometryPointContractData>() }
        };

        [Fact]
        public async Task A_secured_event_takes_its_passphrase_and_later_reads_show_the_registration()
        {
            var calls = new List<string>();
            var riders = new List<EventRiderData> { new EventRiderData { FirebaseUid = "rider-ben" } };
            // The fake picks its answer by method name; calls it does not know return null.
            var client = Fake<IBffEventsClient>.Of((name, args) =>
            {
                calls.Add(name);
                switch (name)
                {
                    case nameof(IBffEventsClient.GetEventAsync):
                        return Task.FromResult(Detail(false));
                    case nameof(IBffEventsClient.GetEventStartListAsync):
                        // Returns a copy so that a list already handed out does not change when a
                        // rider is added.
                        return Task.FromResult(new List<EventRiderData>(riders));
                    // Only the passphrase "club-night-42" in args[1] registers and adds the user
                    // to the riders.
                    case nameof(IBffEventsClient.RegisterToEventAsync) when (string)args[1] == "club-night-42":
                        riders.Add(new EventRiderData { FirebaseUid = "rider-anna" });
                        return Task.FromResult(Detail(true));
                    case nameof(IBffEventsClient.RegisterToEventAsync):
                        // Any other passphrase gives a faulted task with BadRequest and error code
                        // "401".
                        return Task.FromException<EventDetailContractData>(new BffApiErrorException("wrong passphrase", HttpStatusCode.BadRequest, "", new BffApiError { Code = "401" }));
                    default:
                        return null;
                }
            });
            // The user profile answers only its FirebaseUid property, with the id the fake adds to
            // the start list.
            var user = Fake<IUserProfile>.Of((name, _) => name == "get_FirebaseUid" ? "rider-anna" : null);
            var profiles = Fake<IUserProfileManager>.Of((name, _) => name == nameof(IUserProfileManager.GetUser) ? user : null);
            using var ioc = new TestIoC(Fake<IEventAggregator>.Of());
            var clock = new Clock();
            var manager = new EventManager(profiles, client, Fake<IHttpRequestManager>.Of(), clock, new BasicSydenorCacheBuilderFactory(clock));

            Assert.False((await manager.GetEventDetailAsync("ev-club")).IsUserRegistered);
            Assert.Single(await manager.GetStartListAsync("ev-club"));

            // A wrong passphrase is refused with the code the detail screen reads as a wrong password; nothing changes.
            var refused = await Assert.ThrowsAsync<BffApiErrorException>(() => manager.RegisterAsync("ev-club", "guess"));
            Assert.Equal("401", refused.Error.Code);
            // After the refused registration, detail and start list still show the unregistered
            // state.
            Assert.False((await manager.GetEventDetailAsync("ev-club")).IsUserRegistered);
            Assert.Single(await manager.GetStartListAsync("ev-club"));

            // The right one registers: the server's detail is kept (no new fetch) and the start list is fetched again.
            Assert.True((await manager.RegisterAsync("ev-club", "club-night-42")).IsUserRegistered);
            var detail = await manager.GetEventDetailAsync("ev-club");
            Assert.True(detail.IsUserRegistered);
            Assert.Equal(2, detail.ParticipantsCount);
            // Only one GetEventAsync call was made in total: the detail returned by RegisterAsync
            // took the place of the held one.
            Assert.Single(calls, nameof(IBffEventsClient.GetEventAsync));
            // The start list was fetched again, so it now includes the rider the fake added.
            Assert.Contains(await manager.GetStartListAsync("ev-club"), r => r.FirebaseUid == "rider-anna");
        }
    }
}
