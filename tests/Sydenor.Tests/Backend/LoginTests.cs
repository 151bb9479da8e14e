using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User.Subscription;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class LoginTests
    {
        [Fact]
        public void The_login_manager_signs_in_against_the_server_stand_in()
        {
            using var servers = AppServersProcess.Start();
            InProcessApp.Run(() =>
            {
                // The app's back end as the splash starts it; the engine runs frames (main-thread work) while a call is under way.
                UnityEngine.Player.Init(AppServersProcess.NewAppDataFolder());
                AppBootstrapper.Init();
                var loginManager = IoC.Get<ILoginManager>();

                var refused = Assert.Throws<OAuth2InvalidGrantException>(() => Run(() => loginManager.LoginByPassword("anna@example.com", "wrong", true)));
                Assert.Equal("INVALID_PASSWORD", refused.Code);
                Assert.False(loginManager.IsLogged);

                var user = Run(() => loginManager.LoginByPassword("anna@example.com", "anna-rides-1", true));
                Assert.Equal("rider-anna", user.FirebaseUid);
                Assert.Equal("rider-anna", loginManager.LoggedUserFirebaseUid);
                Assert.NotNull(Run(() => IoC.Get<IOAuthTokenService>().GetAccessTokenAsync()));
                Assert.True(Run(() => ((IUserMandatoryDataLoader)IoC.Get<IUserContainer>()).MandatoryDataInit(CancellationToken.None)));
                Assert.Contains(loginManager.GetRememberedUsers(), u => u.FirebaseUid == "rider-anna");

                // Billing and licence stay closed: unpaid, and the device refused.
                var subscription = Run(() => IoC.Get<IUserSubscriptionManager>().GetUserSubscriptionAsync(true));
                Assert.False(subscription.IsValid);
                Assert.False(subscription.IsDeviceAllowed);

                // A virtual partner found by name and chosen on a route is downloaded with his ride, as a ride's start does past
                // the licence check, and so is her personal best there: each with the series that moves the rider.
                var partners = IoC.Get<IVirtualPartnerManager>();
                var ben = Run(() => partners.GetVirtualPartners(102, "ben")).Friends.Single(p => p.UserName == "Ben");
                partners.SaveChosenVirtualPartners(102, new List<VirtualPartnerData> { ben });
                var riders = Run(() => partners.GetVirtualPartnerRiderDefinitions(102, true));
                Assert.Equal(new[] { "Anna", "Ben" }, riders.Select(r => r.UserName));
                Assert.All(riders, r => Assert.True(r.Weight > 0 && r.TimeSeries.TryGetValue(SydenorAttribute.Speed, out var speed) && speed[0] > 0));

                // The engine stand-in keeps its data folder for the test process: a later start there is a first run again.
                loginManager.RemoveRememberMe(user.FirebaseUid);
            });
        }

        private static T Run<T>(Func<Task<T>> call)
        {
            var task = Task.Run(call);
            var end = DateTime.UtcNow.AddMinutes(2);
            UnityEngine.Player.Run(() => task.IsCompleted || DateTime.UtcNow > end);
            return task.IsCompleted ? task.GetAwaiter().GetResult() : throw new TimeoutException("The call did not end in two minutes");
        }
    }
}
