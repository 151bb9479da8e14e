/*
 * Adjusts the slope of SetSimParameters commands according to device fix flags. It returns a new
 * Command only when the slope changed, and the original instance otherwise. Slopes are fractions,
 * logged as percentages, so -0.06 is -6%.
 */
using System;
using NLog;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Service
{
    public class SimParametersFix : BaseCommandFix
    {
        // When theh slope is less then this threshold we limit it
        private const double ZycleMinThreshold = -0.06;
        // BH device max positive threshold (for Power.Easier & Power.Harder app settings)
        private const double BhMaxThreshold = 0.05;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public override CommandType CommandType => CommandType.SetSimParameters;
        
        /// <inheritdoc />
        public override Command Apply(FixType fixToApply, Command command)
        {
            // Commands whose parameters are not SimModeParameters are returned untouched.
            var simParameters = command.Parameters as SimModeParameters;
            if (simParameters == null)
            {
                return command;
            }
            
            var slope = simParameters.Slope;
            var slopeAdjusted = false;
            // Slopes below the floor are raised to it, so -0.10 becomes -0.06.
            if (fixToApply.HasFlag(FixType.CmdCapSlopeNegativeMinThreshold) && slope < ZycleMinThreshold)
            {
                Log.Debug("Slope fix (Zycle): Capping {Original:P} to {Adjusted:P}", slope, ZycleMinThreshold);
                slope = ZycleMinThreshold;
                slopeAdjusted = true;
            }
            
            // This runs after the floor step, and only for positive slopes: the slope is halved,
            // then capped at 0.05. So 0.08 becomes 0.04, and 0.14 becomes 0.07 and then 0.05.
            if (fixToApply.HasFlag(FixType.CmdBhFitnessSlopeLogic) && slope > 0)
            {
                var old = slope;
                slope = slope / 2;
                slope = Math.Min(slope, BhMaxThreshold);
                if (Math.Abs(old - slope) > Double.Epsilon)
                {
                    Log.Debug("Slope fix (BH): Adjusted {Original:P} to {Adjusted:P}", old, slope);
                    slopeAdjusted = true;
                }
            }
            
            if (slopeAdjusted)
            {
                // Command is immutable so create a new one
                var newParameters = new SimModeParameters(slope, simParameters.WindResistanceCoefficient);
                // The wind resistance coefficient and the command's type and action are carried
                // over unchanged.
                return new Command(command.Type, newParameters, command.Action);    
            }

            return command;
        }
    }
}
