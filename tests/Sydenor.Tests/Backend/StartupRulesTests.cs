/*
 * Checks the rules start-up relies on, using the app state machine, the terms-of-service manager,
 * the data store manager and the user DAO. These run over faked BFF clients or a temp folder. The
 * fakes come from the test support library and dispatch on the called member's name. Each fake
 * answers the one read a test cares about and records or counts every other call. Async methods
 * are awaited with Wait or Result, so each test runs straight through on its own thread.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.DataStore;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Tos;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Support;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.UIToolkit.Dashboard;
using Xunit;

namespace Sydenor.Tests.Backend
{
    /// <summary>
    /// The rules the start-up jobs rest on: when the startup queue may go on, the terms of use, the user's data store and
    /// the app version kept with the user's settings.
    /// </summary>
    public class StartupRulesTests
    {
        [Fact]
        public void Only_the_dashboard_without_a_dialog_is_idle()
        {
            // A fresh machine reports Busy until it is told about a top screen.
            var machine = new AppStateMachine(new EventAggregator());
            Assert.Equal(AppState.Busy, machine.GetCurrentState());

            // A dashboard as the engine would hold it; its dialogs decide.
            machine.Handle(new TopScreenChanged((IScreen)RuntimeHelpers.GetUninitializedObject(typeof(DashboardContentScreen)), false));
            Assert.Equal(AppState.Idle, machine.GetCurrentState());
            machine.ForceBusy();
            Assert.Equal(AppState.Busy, machine.GetCurrentState());
            // Each Force is eased before the next one so that InTraining is checked on its own.
            machine.EaseBusy();
            machine.ForceTraining();
            Assert.Equal(AppState.InTraining, machine.GetCurrentState());
            machine.EaseTraining();

            // Any other screen on top (a startup screen, a menu) holds the queue.
            machine.Handle(new TopScreenChanged(Fake<IScreen>.Of(), true));
            Assert.Equal(AppState.Busy, machine.GetCurrentState());
        }

        /// <summary>
        /// Each row gives status, shown and expired. Only "latest" hides the terms and only
        /// "expired" counts as expired; an unknown status is shown but not expired.
        /// </summary>
        [Theory]
        [InlineData("new", true, false)]
        [InlineData("expired", true, true)]
        [InlineData("latest", false, false)]
        [InlineData("unheard-of", true, false)]
        public void Terms_are_shown_until_consent_and_only_expired_ones_count_as_expired(string status, bool shown, bool expired)
        {
            int? confirmed = null;
            // The overview call answers with the row's status and term 4. Every other call is the
            // consent, and its first argument is stored in confirmed.
            var tos = new TosManager(Fake<IBffTermsOfServiceClient>.Of((name, args) => name switch
            {
                nameof(IBffTermsOfServiceClient.GetLatestConsentOverviewAsync) =>
                    Task.FromResult(new TermsOfServiceOverviewContractData { Status = status, LatestEffectiveTermId = 4 }),
                _ => Task.FromResult(confirmed = (int)args[0])
            }));

            tos.DataInit(CancellationToken.None).Wait();
            Assert.Equal(shown, tos.ShouldShowTos());
            Assert.Equal(expired, tos.IsExpired());

            tos.GiveConsent().Wait();
            // GiveConsent confirms the latest effective term id from the overview, 4. After that
            // the terms are no longer shown, whatever the status was.
            Assert.Equal(4, confirmed);
            Assert.False(tos.ShouldShowTos());
        }

        [Fact]
        public void Terms_that_fail_to_load_are_not_shown()
        {
            // Every call returns a faulted task with an IOException, so DataInit meets a failed
            // overview.
            var tos = new TosManager(Fake<IBffTermsOfServiceClient>.Of((_, _) =>
                Task.FromException<TermsOfServiceOverviewContractData>(new IOException("connection refused"))));

            tos.DataInit(CancellationToken.None).Wait();

            // The failed load does not throw out of DataInit, and it leaves nothing to show.
            Assert.False(tos.ShouldShowTos());
        }

        [Fact]
        public void A_data_store_that_fails_to_load_is_not_ready_and_a_later_load_makes_it_ready()
        {
            // The first answer is truncated JSON, so parsing it fails.
            var answer = "{ \"userSettings\": ";
            var updates = 0;
            var store = new DataStoreManager(Fake<IBffUserClient>.Of((name, _) => name switch
            {
                nameof(IBffUserClient.GetUserDataStoreAsync) => Task.FromResult(answer),
                _ => Task.FromResult(++updates)
            }));

            // MandatoryDataInit reports the failure as false instead of throwing.
            Assert.False(store.MandatoryDataInit(CancellationToken.None).Result);
            Assert.False(store.MandatoryDataReady);
            // While the store is not ready, the update reaches no client (updates stays 0), and
            // settings read as a default UserSettingsDataRemote.
            store.UpdateDataStoreAsync(d => d.UserSettings = new UserSettingsDataRemote()).Wait();
            Assert.Equal(0, updates);
            Assert.Equal(new UserSettingsDataRemote().RealityLevel, store.GetUserSettings().RealityLevel);

            answer = "{ \"userSettings\": { \"realityLevel\": 0.75 } }";
            // With valid JSON in place, a second init succeeds and takes realityLevel 0.75.
            Assert.True(store.MandatoryDataInit(CancellationToken.None).Result);
            Assert.Equal(0.75f, store.GetUserSettings().RealityLevel);
        }

        [Fact]
        public void New_user_settings_take_the_app_version_and_saved_ones_keep_theirs()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sydenor-users-" + Guid.NewGuid().ToString("N"));
            try
            {
                var storage = new StorageManager(null, dir);
                new UserDao("1.0.0", storage).SaveSettings(new UserSettingsDataLocal { FirebaseUid = "rider-anna" });

                var updated = new UserDao("1.1.0", storage);
                var settings = updated.LoadSettings("rider-anna");
                // A DAO built with 1.1.0 loads the stored 1.0.0 instead of stamping its own
                // version.
                Assert.Equal("1.0.0", settings.AppVersion);
                settings.ShowDebugViews = true;
                // Saving loaded settings through the newer DAO must keep the version they already
                // carry.
                updated.SaveSettings(settings);

                // What's new compares this with the running version.
                Assert.Equal("1.0.0", updated.LoadSettings("rider-anna").AppVersion);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
