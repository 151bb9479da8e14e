/*
 * Answers a shifting-state request by reading the resistance controller of the bike device set and
 * publishing its shifting indicator state as a message on a background thread. If the bike device
 * set has no resistance controller, nothing is published and the request is silently dropped.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using Sydenor.UI.Training.Shifting;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.Backend.Device.Shifting.Message;

namespace Sydenor.UI.Training.Shifting
{
    public class ShiftingCommandProcessor : AppCommandProcessorBase<ShiftingStateCommand>
    {
        private readonly DeviceSetManager deviceSetManager;

        private readonly IEventAggregator messenger;

        public ShiftingCommandProcessor(DeviceSetManager deviceSetManager, IEventAggregator messenger)
        {
            this.deviceSetManager = deviceSetManager ?? throw new ArgumentNullException(nameof(deviceSetManager));
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        }

        public override void Process(ShiftingStateCommand command)
        {
            ResistanceController controller = deviceSetManager.BikeDeviceSet.ResistanceController;
            if (controller == null)
            {
                return;
            }

            // When the controller has no shifting indicator, the shifting type falls back to 0 and
            // the gear indicator to null, so a message still goes out carrying the active flag.
            messenger.PublishOnBackgroundThread(new ShiftingStateMessage(controller.ShiftingIndicatorActive, controller.ShiftingIndicator?.ShiftingType ?? 0, controller.ShiftingIndicator
                ?.CurrentGearIndicator));
        }
    }
}
