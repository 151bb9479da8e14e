/*
 * Adds a pace partner for a rider whose saved settings have no pace partner list, and checks that
 * a list with one entry gets saved. The settings fake hands out a single shared object and applies
 * each save action to it at once. So the test reads the saved result straight from remote.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Support;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Training.PacePartnerRiders;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class PacePartnerManagerTests
    {
        [Fact]
        public void A_rider_with_no_saved_pace_partners_adds_a_first_one()
        {
            var remote = new UserSettingsDataRemote { PacePartners = null };
            var settings = Fake<IUserSettingsManager>.Of((name, args) =>
            {
                if (name == nameof(IUserSettingsManager.GetRemoteSettings)) return remote;
                if (name == nameof(IUserSettingsManager.SaveRemoteSettings)) ((Action<UserSettingsDataRemote>)args[0])(remote);
                return null;
            });
            // Property getters arrive under their get_ names; weight 70 and FTP 210 are the
            // profile values on offer, and every other call returns null.
            var profile = Fake<IUserProfile>.Of((name, _) => name switch { "get_Weight" => 70f, "get_Ftp" => 210, _ => null });
            var profiles = Fake<IUserProfileManager>.Of((name, _) => name == nameof(IUserProfileManager.GetUserAsync) ? Task.FromResult(profile) : null);
            using var ioc = new TestIoC(settings, profiles, Fake<IUiAnalyticsManager>.Of());

            var manager = new PacePartnerManager(101, true);
            manager.AddPacePartner();

            Assert.NotNull(remote.PacePartners);
            Assert.Single(remote.PacePartners);
            // The first partner gets kit 0.
            Assert.Equal(0, remote.PacePartners[0].Kit);
        }
    }
}
