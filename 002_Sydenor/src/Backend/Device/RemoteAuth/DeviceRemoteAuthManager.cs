using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Zwift;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.Device.RemoteAuth
{
    /// <summary>
    /// Sends each auth challenge from a device to the backend and writes the reply back over BLE.
    /// Only the latest challenge stays active.
    /// </summary>
    public class DeviceRemoteAuthManager : EventAggregatorSubscriber, IDeviceRemoteAuthManager, IHandle<ZwiftAuthChallengeReceivedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static readonly TimeSpan WriteRetryDelayInMilliseconds = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan BleWriteCommandTimeoutInSeconds = TimeSpan.FromSeconds(5);
        private const int MaxBleWriteRetries = 3;
        private readonly MainDeviceAdapter deviceAdapter;
        private readonly IHttpRequestManager httpRequestManager;
        private CancellationTokenSource authChallengeCts;

        public DeviceRemoteAuthManager(MainDeviceAdapter deviceAdapter, IHttpRequestManager httpRequestManager, IEventAggregator messenger = null) : base(messenger, true)
        {
            this.deviceAdapter = deviceAdapter ?? throw new ArgumentNullException(nameof(deviceAdapter));
            this.httpRequestManager = httpRequestManager ?? throw new ArgumentNullException(nameof(httpRequestManager));
        }

        /// <summary>
        /// Messages with no payload or no peripheral address are dropped with a warning and nothing
        /// is sent.
        /// </summary>
        void IHandle<ZwiftAuthChallengeReceivedMessage>.Handle(ZwiftAuthChallengeReceivedMessage message)
        {
            if (message == null)
            {
                Log.Warn("Received null auth challenge message");
                return;
            }

            if (message.Payload == null || message.Payload.Length == 0)
            {
                Log.Warn("Received auth challenge message with empty challenge data");
                return;
            }

            if (message.ServiceInfo?.Peripheral == null || string.IsNullOrEmpty(message.ServiceInfo.Peripheral.Address))
            {
                Log.Warn("Received auth challenge message with missing peripheral information");
                return;
            }

            // Cancel any in-flight auth response for the previous device/challenge.
            authChallengeCts?.Cancel();
            authChallengeCts?.Dispose();
            authChallengeCts = new CancellationTokenSource();

            // This is fire and forget. HandleAuthChallengeAsync catches its own exceptions, so
            // none escape to the caller.
            HandleAuthChallengeAsync(message, authChallengeCts.Token).AsyncCall();
        }

        private async Task HandleAuthChallengeAsync(ZwiftAuthChallengeReceivedMessage message, CancellationToken cancellationToken)
        {
            try
            {
                Log.Info("Processing auth challenge for device type: {DeviceType}, address: {Address}",
                    message.DeviceType, message.ServiceInfo.Peripheral.Address);

                var operation = new DeviceAuthChallengeOperation(message.Payload, cancellationToken);
                var response = await operation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

                // This check stops a superseded challenge from writing a stale reply after the
                // HTTP call returns.
                cancellationToken.ThrowIfCancellationRequested();

                if (response.Length == 0)
                {
                    Log.Debug("Received empty auth response from API for device type: {DeviceType}, address: {Address}",
                        message.DeviceType, message.ServiceInfo.Peripheral.Address);
                    return;
                }

                Log.Debug("Received auth response from API for device type: {DeviceType}, address: {Address}, response data: {Data}",
                    message.DeviceType, message.ServiceInfo.Peripheral.Address, response.ToHexString());

                await WriteResponseToDeviceWithRetryAsync(message.ServiceInfo.Peripheral.Address, response, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Log.Warn("Auth challenge processing was cancelled for device type: {DeviceType} (superseded by new challenge)",
                    message?.DeviceType);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to process auth challenge for device type: {DeviceType}", message?.DeviceType);
            }
        }

        /// <summary>
        /// Cancels any in-flight challenge so no write happens after disposal.
        /// </summary>
        protected override void DoDisposeManaged()
        {
            base.DoDisposeManaged();

            if (authChallengeCts == null)
            {
                return;
            }

            authChallengeCts?.Cancel();
            authChallengeCts?.Dispose();
            authChallengeCts = null;
        }

        /// <summary>
        /// Makes up to MaxBleWriteRetries attempts, each limited to
        /// BleWriteCommandTimeoutInSeconds, with WriteRetryDelayInMilliseconds between them. Worst
        /// case is 3 × 5 s + 2 × 0.1 s = 15.2 s. After the final failure it logs and returns
        /// without throwing.
        /// </summary>
        private async Task WriteResponseToDeviceWithRetryAsync(string deviceAddress, byte[] responseData, CancellationToken cancellationToken)
        {
            var attempt = 1;

            while (attempt <= MaxBleWriteRetries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                bool success;
                // Linking the tokens lets either the per-attempt timeout or the challenge
                // cancellation end the wait.
                using (var timeoutCts = new CancellationTokenSource(BleWriteCommandTimeoutInSeconds))
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token))
                {
                    try
                    {
                        success = await SendCommandAsync(deviceAddress, responseData, linkedCts);
                    }
                    catch (TaskCanceledException)
                    {
                        Log.Warn("SendCommand timed out after {Timeout} for device {Address}", BleWriteCommandTimeoutInSeconds, deviceAddress);
                        success = false;
                    }
                }

                if (success)
                {
                    return;
                }

                // Failed - wait and retry if not last attempt
                if (attempt < MaxBleWriteRetries)
                {
                    Log.Warn("Auth response command failed for device {Address}, attempt {Attempt}/{MaxRetries}. Retrying...",
                        deviceAddress, attempt, MaxBleWriteRetries);

                    await Task.Delay(WriteRetryDelayInMilliseconds, cancellationToken);
                }
                else
                {
                    Log.Error("Auth response command failed for device {Address} after {MaxRetries} attempts",
                        deviceAddress, MaxBleWriteRetries);
                }

                attempt++;
            }
        }

        /// <summary>
        /// Returns false at once if the device is not found or SendCommand rejects the command.
        /// Otherwise the result comes from the command's status callback, or the task is cancelled
        /// when the token fires.
        /// </summary>
        private Task<bool> SendCommandAsync(string deviceAddress, byte[] responseData, CancellationTokenSource cts)
        {
            var tcs = new TaskCompletionSource<bool>();

            var device = deviceAdapter.GetDevices().OfType<BleDevice>()
                .FirstOrDefault(d => d.Address == deviceAddress);

            if (device == null)
            {
                Log.Warn("Cannot write auth response: BLE device not found for address {Address}", deviceAddress);
                return Task.FromResult(false);
            }

            // Register cancellation to complete the task as cancelled
            cts.Token.Register(() => tcs.TrySetCanceled());

            // TrySet calls let whichever of the callback and cancellation comes first decide the
            // result; later calls have no effect.
            var command = CommandFactory.SetAuthChallengeResponse(responseData, status =>
            {
                if (status.IsSuccess)
                {
                    Log.Info("Auth response written successfully to device {Address}", deviceAddress);
                    tcs.TrySetResult(true);
                }
                else
                {
                    Log.Warn("Auth response command failed for device {Address}. ResponseCode: {Code}",
                        deviceAddress, status.ResponseCode);
                    tcs.TrySetResult(false);
                }
            });

            if (!device.SendCommand(command))
            {
                Log.Warn("SendCommand returned false for device {Address}", deviceAddress);
                return Task.FromResult(false);
            }

            return tcs.Task;
        }
    }
}
