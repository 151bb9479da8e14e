/*
 * Handles SetPreferredRideModeCommand by writing the command's ride mode into the user's local
 * settings; the command only carries that value, fixed at construction.
 */
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Sys.AppCommand;

namespace Sydenor.UI.Common.Command {
    public class RideModeCommandProcessor : AppCommandProcessorBase<SetPreferredRideModeCommand> {
        private readonly IUserSettingsManager userSettingsManager;

        public RideModeCommandProcessor(IUserSettingsManager userSettingsManager) {
            this.userSettingsManager = userSettingsManager;
        }

        public override void Process(SetPreferredRideModeCommand command) {
            // The callback reports whether it changed anything: false when the stored mode already
            // matches, true after writing the new one.
            userSettingsManager.SaveLocalSettingsIf( data => {
                if (data.PreferredRideMode == command.PreferredRideMode) {
                    return false;
                }
                data.PreferredRideMode = command.PreferredRideMode;
                return true;
            });
        }
    }

    public class SetPreferredRideModeCommand : IAppCommand {
        public RideMode PreferredRideMode { get; }

        public SetPreferredRideModeCommand(RideMode preferredRideMode) {
            PreferredRideMode = preferredRideMode;
        }
    }
}
