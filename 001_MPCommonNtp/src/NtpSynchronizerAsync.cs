/*
 * Measures how far the local clock is from NTP servers over UDP and hands back the combined offset
 * as a task. SynchronizeAsync marks the run started, clears the collected packets and launches
 * SynchronizeInternal, which sends one request per configured server and then polls the packet
 * count while the listener callback adds each reply. When waiting ends, CheckResponses reduces the
 * copied replies with BasicNtpDataProcessor and completes the shared TaskCompletionSource, or any
 * exception completes it as faulted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.Loggers;

namespace MPCommon.Ntp
{
    public class NtpSynchronizerAsync
    {
        private readonly LiteNetLib.NetManager netManager;
        private readonly NtpSynchronizerSetup setup;
        private readonly INtpDataProcessor ntpDataProcessor;
        /// <summary>
        /// Recreated on each run, so a caller's task reflects only the run it started.
        /// </summary>
        private TaskCompletionSource<TimeSpan> taskSource = new TaskCompletionSource<TimeSpan>();
        private ConcurrentBag<NtpPacket> offsets = new ConcurrentBag<NtpPacket>();
        private readonly object offsetsLock = new object();
        private readonly object statusLock = new object();
        
        public int ResponsesCount
        {
            get
            {
                lock (offsetsLock)
                {
                    return offsets.Count;
                }
            }
        }
        
        public NtpSyncStatus Status { get; private set; }

        public NtpSynchronizerAsync(NtpSynchronizerSetup setup = null, IMpLogger logger = null)
        {
            this.setup = setup ?? new NtpSynchronizerSetupBuilder().Build();

            ntpDataProcessor = new BasicNtpDataProcessor();
            var listener = new EventBasedNetListener();
            listener.NtpResponseEvent += ListenerOnNtpResponseEvent;
            netManager = new NetManager(listener);
            NetDebug.Logger = logger;
            
        }

        #region Public methods
        /// <summary>
        /// Throws synchronously if a run is already Started; otherwise returns at once, and the
        /// task completes when SynchronizeInternal sets a result or exception.
        /// </summary>
        public Task<TimeSpan> SynchronizeAsync(CancellationToken ct = default(CancellationToken))
        {
            // Checked before the bag is reset so a rejected call cannot wipe the packets of the
            // run in progress.
            SetStarted();
            lock (offsetsLock)
            {
                offsets = new ConcurrentBag<NtpPacket>();
            }
            taskSource = new TaskCompletionSource<TimeSpan>();
            
            var task = SynchronizeInternal(ct);
            
            
            return taskSource.Task;
        }
        
        public List<NtpResponseDetail> GetResponseDetails()
        {
            lock (offsetsLock)
            {
                return offsets.Select(i => new NtpResponseDetail
                {
                    Precision = i.Precision,
                    Offset = i.CorrectionOffset,
                    ReceiveTimestamp = i.ReceiveTimestamp,
                    TransmitTimestamp =  i.TransmitTimestamp,
                }).ToList();
            }
        }

        #endregion

        private void SetStatus(NtpSyncStatus newStatus)
        {
            lock (statusLock)
            {
                Status = newStatus;
            }
        }
        
        private void SetStarted()
        {
            lock (statusLock)
            {
                if (Status == NtpSyncStatus.Started)
                {
                    throw new Exception("NTP synchronization is running");
                }

                Status = NtpSyncStatus.Started;
            }
        }
        
        private async Task SynchronizeInternal(CancellationToken ct)
        {
            try
            {
                var serverStarted = netManager.Start();

                if (!serverStarted)
                {
                    throw new Exception("The UDP client could not start");
                }

                ct.ThrowIfCancellationRequested();

                // Build guarantees NtpServers has at least RequestCount entries, so index i stays
                // in range; the 1 ms cancellable delay spaces the requests.
                for (int i = 0; i < setup.RequestCount; i++)
                {
                    netManager.CreateNtpRequest(setup.NtpServers[i]);
                    await Task.Delay(1, ct);
                }

                // With defaults (4 requests, 400 ms wait, 1000 ms timeout, 1 minimum): the first
                // loop polls every 20 ms until all 4 reply or 400 ms pass; the second continues up
                // to 1000 ms from this same start only while no reply has arrived.
                var startedTime = DateTime.Now;
                while (DateTime.Now - startedTime <= setup.ResponseWaitTime && ResponsesCount < setup.RequestCount)
                {
                    await Task.Delay(20, ct);
                }

                while (DateTime.Now - startedTime <= setup.Timeout && ResponsesCount < setup.MinimalResponsesCount)
                {
                    await Task.Delay(20, ct);
                }

                // Stopped before the result is handed out (its continuation may run inline and start the next run).
                netManager.Stop();
                CheckResponses();
            }
            catch (Exception e)
            {
                // Reached on start failure, on cancellation (Task.Delay throws on ct) and on the
                // checks in CheckResponses, in which case Stop runs a second time.
                netManager.Stop();
                SetStatus(NtpSyncStatus.FinishedByError);
                taskSource.SetException(e);
            }
        }

        private void CheckResponses()
        {
            if (offsets.IsEmpty)
            {
                throw new Exception("No reply was delivered");
            }

            // Example: a minimum of 2 with one reply fails here even though the bag is not empty.
            if (offsets.Count < setup.MinimalResponsesCount)
            {
                throw new Exception("Small number of responses were returned");
            }

            var res = ntpDataProcessor.Process(GetResponseDetails());
            
            // SetResult throws InvalidOperationException if the task was already completed; it is
            // caught here so it does not reach SynchronizeInternal's catch, whose SetException
            // would throw again.
            try
            {
                SetStatus(NtpSyncStatus.FinishedSuccess);
                taskSource.SetResult(TimeSpan.FromMilliseconds(res));
            }
            catch (InvalidOperationException)
            {
            }
        }
        
        /// <summary>
        /// Null packets are ignored; replies are added without offsetsLock, as ConcurrentBag
        /// accepts concurrent Add calls.
        /// </summary>
        private void ListenerOnNtpResponseEvent(NtpPacket packet)
        {
            if (packet == null)
            {
                return;
            }

            offsets.Add(packet);
        }
    }

    public enum NtpSyncStatus
    {
        Init,
        Started,
        FinishedSuccess,
        FinishedByError
    }
}
