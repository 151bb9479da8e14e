/*
 * Runs one automatic scan-and-pair cycle. The constructor subscribes to discovery messages, starts
 * the adapter's scan and arms a one-shot timer; discoveries collect by address until the timer
 * hands Finish to the UI thread. Finish snapshots the candidates, stops everything through
 * Dispose, fills the empty power and heart rate slots of the bike set and then calls the
 * completion. Cancel or Dispose before that stops the scan and turns Finish into a no-op, so the
 * completion never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Scans for a while, then pairs what it found into the empty slots of the bike set: the
    /// strongest trainer or power meter first (its other abilities fill the other empty slots),
    /// then the strongest heart rate monitor. Completion is reported on the UI thread; a
    /// cancelled scan reports nothing.
    /// </summary>
    public class AutoscanController : IHandle<DeviceDiscoveredMessage>, IDisposable
    {
        /// <summary>
        /// Read when each controller is built, so changing it affects only controllers created
        /// afterwards.
        /// </summary>
        public static TimeSpan ScanDuration = TimeSpan.FromSeconds(10);

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly Action completed;
        private readonly DeviceSetManager deviceSetManager;
        private readonly IEventAggregator messenger;
        /// <summary>
        /// Guarded by locking on itself, since Handle and Finish both touch it.
        /// </summary>
        private readonly Dictionary<string, DeviceInfo> found = new();
        private readonly Timer timer;

        public AutoscanController(Action completed, AutoscanStartFromType startFrom,
            DeviceSetManager deviceSetManager = null, IEventAggregator messenger = null)
        {
            this.completed = completed;
            this.deviceSetManager = deviceSetManager ?? IoC.Get<DeviceSetManager>();
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();
            Log.Info("Autoscan started from {From}", startFrom);
            // Subscribing before the scan starts means no early discovery is missed.
            this.messenger?.Subscribe(this);
            this.deviceSetManager.DeviceAdapter.StartScan();
            // Fires once after ScanDuration, since the period is infinite; the callback only hands
            // Finish to the UI thread.
            timer = new Timer(_ => ((Action)Finish).OnUIThread(), null, ScanDuration, Timeout.InfiniteTimeSpan);
        }

        public bool Disposed { get; private set; }

        public void Handle(DeviceDiscoveredMessage message)
        {
            lock (found)
            {
                // Keyed by address, so repeated reports of one device count once and keep the
                // latest info.
                found[message.DeviceInfo.Address] = message.DeviceInfo;
            }
        }

        public void Cancel() => Dispose();

        /// <summary>
        /// Pairs the best of what was found; then the completion runs.
        /// </summary>
        public void Finish()
        {
            // Returns when cancelled or already finished; this is how a cancelled scan reports
            // nothing.
            if (Disposed)
            {
                return;
            }

            List<DeviceInfo> candidates;
            // Copied under the lock, so late discoveries cannot change the list while pairing
            // walks it.
            lock (found)
            {
                candidates = found.Values.ToList();
            }

            // Disposing first stops the timer, the subscription and the scan before any device is
            // created.
            Dispose();
            var set = deviceSetManager.BikeDeviceSet;
            // Controllable trainers are preferred: a CyclingControllable device that also offers
            // CyclingPower fills the power slot, and a plain power meter is tried only if that
            // left the slot empty.
            if (set.PowerSource == null)
            {
                TryPair(candidates, DeviceSourceType.CyclingControllable, DeviceSourceType.CyclingPower);
                if (set.PowerSource == null)
                {
                    TryPair(candidates, DeviceSourceType.CyclingPower, DeviceSourceType.CyclingPower);
                }
            }

            if (set.HeartRateSource == null)
            {
                TryPair(candidates, DeviceSourceType.HeartRate, DeviceSourceType.HeartRate);
            }

            // Runs whether or not anything was paired, and before the completion callback.
            deviceSetManager.ReleaseRemovedDevices();
            completed?.Invoke();
        }

        /// <summary>
        /// A candidate must carry both the wanted and the slot flag; in the power meter pass they
        /// are the same flag.
        /// </summary>
        private void TryPair(List<DeviceInfo> candidates, DeviceSourceType wanted, DeviceSourceType slot)
        {
            var best = candidates
                .Where(info => info.SupportedSourceTypes.HasFlag(wanted) && info.SupportedSourceTypes.HasFlag(slot))
                .OrderByDescending(info => deviceSetManager.DeviceAdapter.SignalStrength(info.Address)?.RawValue ?? int.MinValue)
                .FirstOrDefault();
            // When nothing suitable was found, the slot stays as it was.
            if (best == null)
            {
                return;
            }

            try
            {
                // Only the single best candidate is tried; if creating or assigning it throws, the
                // error is logged and no second candidate is used.
                var device = deviceSetManager.DeviceAdapter.CreateDevice(best);
                if (device != null)
                {
                    deviceSetManager.SetSource(slot, device);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Autoscan could not pair {Device}: {Message}", best, e.Message);
            }
        }

        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;
            timer.Dispose();
            messenger?.Unsubscribe(this);
            // StopScan is skipped once the adapter is disposed.
            if (!deviceSetManager.DeviceAdapter.IsDisposed)
            {
                deviceSetManager.DeviceAdapter.StopScan();
            }
        }
    }
}
