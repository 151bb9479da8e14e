/*
 * Checks that BleCommandFix.Apply turns a simulation-parameter command into a new Command with an
 * adjusted slope while the caller's callback still fires, and that a calibration-type query passes
 * its answer, or a failure, to the caller.
 */
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Xunit;

namespace Sydenor.Tests.Backend.Device
{
    public class DeviceCommandTests
    {
        [Fact]
        public void SlopeFixesMakeANewCommandThatKeepsTheCallerAction()
        {
            // answered stays null until the callback runs, so reading answered.IsSuccess below
            // proves that the copied command still calls the original lambda.
            CommandResponseStatus answered = null;
            var command = new Command(CommandType.SetSimParameters, new SimModeParameters(-0.10, 0.4),
                (status, _) => answered = status);

            var fixedCommand = BleCommandFix.Apply(FixType.CmdCapSlopeNegativeMinThreshold, command);
            Assert.NotSame(command, fixedCommand);
            // The negative-slope cap moves -0.10 up to -0.06, while the wind coefficient 0.4 is
            // copied unchanged.
            Assert.Equal(-0.06, ((SimModeParameters)fixedCommand.Parameters).Slope, 6);
            Assert.Equal(0.4, ((SimModeParameters)fixedCommand.Parameters).WindResistanceCoefficient, 6);

            fixedCommand.InvokeSuccessAction();
            Assert.True(answered.IsSuccess);

            // BH logic halves positive slopes and caps them at 5%
            var bh = BleCommandFix.Apply(FixType.CmdBhFitnessSlopeLogic, CommandFactory.SetSimModeParam(new SimModeParameters(0.14, 0)));
            // 0.14 halved is 0.07, which is above the 5% cap, so the result is 0.05.
            Assert.Equal(0.05, ((SimModeParameters)bh.Parameters).Slope, 6);
            // FixType.None returns the very same instance rather than a copy.
            Assert.Same(command, BleCommandFix.Apply(FixType.None, command));
        }

        [Fact]
        public void CalibrationTypeAnswerReachesTheCaller()
        {
            RollDownCalibrationType? type = null;
            var failed = false;
            var command = CommandFactory.GetCalibrationType((status, t) => { type = t; failed = !status.IsSuccess; });
            Assert.Equal(CommandType.GetRollDownCalibrationType, command.Type);

            command.InvokeSuccessAction(RollDownCalibrationType.KeepSpeed);
            Assert.Equal(RollDownCalibrationType.KeepSpeed, type);

            // A failed response code reaches the same callback without a value, so the type set
            // just before is overwritten with null.
            command.InvokeAction(CommandResponseCode.OperationFailed);
            Assert.True(failed);
            Assert.Null(type);
        }
    }
}
