/*
 * Feeds decoded CTF pages into a CrankTorqueFrequencyComputation. When that computation reports a
 * change, it raises SampleChanged through a weak event. Calibration responses push offsets into a
 * five-sample moving average. Once the buffer is full and the samples agree closely, the average
 * becomes the computation's offset. Any page whose first byte is not 1 ends a calibration run and
 * clears the buffer. Release detaches all handlers.
 */
using System;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfDevice
    {
        public event EventHandler<CrankTorqueFrequencyComputation> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        private readonly CrankTorqueFrequencyComputation pageProcessor = new CrankTorqueFrequencyComputation();
        private readonly RollingMovingAverage ma = new RollingMovingAverage(OffsetBufferSize);

        private WeakEvent<EventHandler<CrankTorqueFrequencyComputation>> sampleChanged;
        private const int OffsetBufferSize = 5;
        private const int MaxAllowedOffsetVariance = 16;
        private const int MaxAllowedAvgOffsetDiff = 200;

        /// <summary>
        /// The buffer is cleared only on a change from true to false. Setting the same value again
        /// does nothing.
        /// </summary>
        private bool OffsetCalibrationInProgress
        {
            get => offsetCalibrationInProgress;
            set
            {
                if (value == offsetCalibrationInProgress) return;

                if (value == false)
                {
                    ma.Clear();
                }

                offsetCalibrationInProgress = value;
            }
        }

        private bool offsetCalibrationInProgress;
        
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static bool Debug => Log.IsDebugEnabled && (Settings.AppConfig.DebugDeviceAdapter || Settings.AppConfig.DebugAntAdapter);
        
        public CtfDevice(EventHandler<CrankTorqueFrequencyComputation> sampleChanged)
        {
            SampleChanged += sampleChanged;
        }

        public void Release()
        {
            sampleChanged.RemoveAllHandlers();
        }

        public void ProcessPageValue(BasePageValue pageValue)
        {
            // Leaving a calibration run here is what discards a partly filled or rejected offset
            // buffer.
            if (OffsetCalibrationInProgress && pageValue.RawData[0] != 1)
            {
                OffsetCalibrationInProgress = false;
            }

            switch (pageValue)
            {
                case CtfMainDataPageValue ctfPage:
                    ProcessCrankTorqueFrequencyPage(ctfPage);
                    break;
                case CtfCalibrationResponseMainDataPageValue ctfCalibrationResponse:
                    ProcessCtfCalibrationResponse(ctfCalibrationResponse);
                    break;
                default:
                    // Only main data pages and offset calibration responses are accepted; any
                    // other page type throws.
                    throw new ArgumentException($"Wrong page to precess: {pageValue.RawData}", nameof(pageValue));
            }
        }

        private void ProcessCrankTorqueFrequencyPage(CtfMainDataPageValue ctfPage)
        {
            var changedTriggered = pageProcessor.Process(ctfPage.CrankTorqueFrequency);

            if (changedTriggered)
            {
                // Handlers run through SafeInvoke, given the logger, with this device and the
                // shared computation as arguments.
                ExceptionUtils.SafeInvoke(sampleChanged, new object[] { this, pageProcessor }, Log);
            }
        }

        private void ProcessCtfCalibrationResponse(CtfCalibrationResponseMainDataPageValue response)
        {
            if (Debug)
            {
                Log.Debug("{ResponseType} received, offset: {Offset}", nameof(CtfCalibrationResponseMainDataPageValue),
                    response.Offset);
            }

            OffsetCalibrationInProgress = true;

            ma.Push(response.Offset);

            // Nothing is decided until five offsets have been collected.
            if (ma.Buffer.Count != OffsetBufferSize) return;

            if (pageProcessor.Offset.HasValue)
            {
                // If an offset is already set, a new average more than 200 away from it is
                // ignored. For example, an old offset of 500 and an average of 750 differ by 250,
                // so the buffer is left as is. The first calibration skips this check.
                var currentOffsetDiff = Math.Abs(pageProcessor.Offset.Value - ma.Value);

                if (currentOffsetDiff > MaxAllowedAvgOffsetDiff) return;
            }

            // This is the population variance of the five samples. For example, 500, 502, 498, 501
            // and 499 average to 500, with squared deviations 0, 4, 4, 1 and 1. Their sum of 10
            // divided by 5 gives 2, which is within 16.
            var offsetVariance = ma.Buffer.Sum(item => Math.Pow(ma.Value - item, 2)) / OffsetBufferSize;

            if (offsetVariance <= MaxAllowedOffsetVariance)
            {
                // The cast to uint drops the fractional part of the average. Clearing the buffer
                // afterwards means the next calibration starts from fresh samples.
                pageProcessor.Offset = (uint)ma.Value;
                ma.Clear();
            }
        }
    }
}
