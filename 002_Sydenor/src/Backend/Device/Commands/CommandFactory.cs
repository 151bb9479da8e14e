/*
 * Builds the Command for each device request, pairing its CommandType with the parameter the
 * device expects, such as an int power, or a double gear ratio or crank length. It also adapts
 * simpler callbacks to the two-argument CommandAction. Callers that only need the status get their
 * callback wrapped by Respond, which drops the response data. GetCalibrationType instead reads
 * that data as a RollDownCalibrationType.
 */
using System;
using Sydenor.Backend.Device.Calibration;

namespace Sydenor.Backend.Device.Commands
{
    public static class CommandFactory
    {
        public static Command SetTargetPower(int power) => new(CommandType.SetTargetPower, power);

        public static Command SetSimModeParam(SimModeParameters parameters) => new(CommandType.SetSimParameters, parameters);

        public static Command SetTargetGear(double gearRatio) => new(CommandType.SetTargetGear, gearRatio);

        public static Command GetCurrentGear() => new(CommandType.GetCurrentGear);

        public static Command SetSystemWeight(Action<CommandResponseStatus> onResponse = null) =>
            new(CommandType.SetSystemWeight, null, Respond(onResponse));

        public static Command SetCrankLength(double length, Action<CommandResponseStatus> onResponse = null) =>
            new(CommandType.SetCrankLength, length, Respond(onResponse));

        /// <summary>
        /// The response data is cast with as, so data of any other type, or no data, reaches the
        /// callback as null.
        /// </summary>
        public static Command GetCalibrationType(Action<CommandResponseStatus, RollDownCalibrationType?> onResponse) =>
            new(CommandType.GetRollDownCalibrationType, null,
                (status, data) => onResponse?.Invoke(status, data as RollDownCalibrationType?));

        public static Command StartTraining() => new(CommandType.StartTraining);

        public static Command PauseTraining() => new(CommandType.PauseTraining);

        public static Command ResumeTraining() => new(CommandType.ResumeTraining);

        public static Command StopTraining(Action<CommandResponseStatus> onResponse = null) =>
            new(CommandType.StopTraining, null, Respond(onResponse));

        public static Command SetAuthChallengeResponse(byte[] responseData, Action<CommandResponseStatus> onResponse) =>
            new(CommandType.SetAuthChallengeResponse, responseData, Respond(onResponse));

        /// <summary>
        /// A null callback gives a null action, so InvokeAction on the command does nothing.
        /// Otherwise the response data is discarded and only the status is passed on.
        /// </summary>
        private static CommandAction Respond(Action<CommandResponseStatus> onResponse) =>
            onResponse == null ? null : (status, _) => onResponse(status);
    }
}
