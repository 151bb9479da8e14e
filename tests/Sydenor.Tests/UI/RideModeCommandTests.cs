using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Sys.AppCommand;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class RideModeCommandTests
    {
        class SettingsManager : IUserSettingsManager
        {
            public readonly UserSettingsDataLocal Local = new();
            public int Saves;
            public UserSettingsDataRemote GetRemoteSettings() => throw new NotSupportedException();
            public UserSettingsDataLocal GetLocalSettings() => Local;
            public void SaveRemoteSettings(Action<UserSettingsDataRemote> dataActions) => throw new NotSupportedException();
            public void SaveRemoteSettingsIf(Func<UserSettingsDataRemote, bool> dataActionsFunc) => throw new NotSupportedException();
            public void SaveLocalSettings(Action<UserSettingsDataLocal> dataActions) => SaveLocalSettingsIf(s => { dataActions(s); return true; });
            public void SaveLocalSettingsIf(Func<UserSettingsDataLocal, bool> dataActionsFunc) { if (dataActionsFunc(Local)) Saves++; }
        }

        [Fact]
        public void DispatchedRideModeIsSavedOnlyWhenItChanges()
        {
            var settings = new SettingsManager();
            var dispatcher = new AppCommandDispatcher();
            dispatcher.RegisterAsUserProcessor(new RideModeCommandProcessor(settings));

            dispatcher.Dispatch(new SetPreferredRideModeCommand(RideMode.TimeTrial));
            dispatcher.Dispatch(new SetPreferredRideModeCommand(RideMode.TimeTrial));

            Assert.Equal(RideMode.TimeTrial, settings.Local.PreferredRideMode);
            Assert.Equal(1, settings.Saves);
        }
    }
}
