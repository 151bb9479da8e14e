/*
 * Keeps the on-screen list of discovered devices for one source type and drives the flow of
 * assigning a device the user picks to that source type. The list itself is the
 * ScannedDevicesDataSource's Data, reached through the view; while filtering is on, devices whose
 * supported source types lack this type go into ignoredDevices instead, until ShowAllDevices lists
 * them all. ItemSelected assigns an already connected device at once, or else stores it as
 * pendingConnectionDevice and waits for that device's connection-status message to finish or fail
 * the flow. CancelConnectingToDevice and OnDestroy abandon a pending connection. SetSourceType
 * must be called before Start fetches the view, and each ended connection attempt is reported
 * through LogDeviceConnectedByUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Analytics;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging;
using MPCommon;
using MPCommon.Loggers;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Sydenor.UI.Device {
    public class ScanListViewController : ViewController, IHandle<DeviceDiscoveredMessage>, IHandle<DeviceConnectionStatusChangedMessage>, IHandle<DeviceInfoChangedMessage> {
        /// <summary>
        /// Every warning toast raised here uses this Id, so OnDestroy can hide whichever one is
        /// showing.
        /// </summary>
        private const string NotificationToastId = "ScanListViewControllerNotificationToast";

        /// <summary>
        /// Raised with the device and Connecting when a connection is awaited, then with null and
        /// Connected, Failed or Canceled when that wait ends.
        /// </summary>
        public event Action<BaseDevice, DeviceConnectionChangeReason> OnConnectingDeviceChanged;

        /// <summary>
        /// Null until Start has assigned the view; message handlers check this before touching the
        /// list.
        /// </summary>
        private IList<DeviceInfo> Data => view == null ? null : ((ScannedDevicesDataSource) view.DataSource).Data;

        public bool ReadyToReceiveDeviceInfoData { get; private set; }

        private DeviceSetManager deviceSetManager;
        private ISensorAnalyticsManager sensorAnalyticsManager;

        private ScanListView view;

        /// <summary>
        /// Discovered devices held back by the source-type filter; ShowAllDevices moves all of them
        /// into the list at once.
        /// </summary>
        private readonly ISet<DeviceInfo> ignoredDevices = new HashSet<DeviceInfo>();
        private DeviceSourceType type;
        private bool applyDeviceFilter = true;
        /// <summary>
        /// Time of the last visible-row refresh, used by Update to throttle refreshes.
        /// </summary>
        private TimeSpan updateVisibleItemsTimestamp;

        /// <summary>
        /// Device the user picked that was not yet connected; non-null only while its status
        /// message is awaited, and it is the only device whose status messages are acted on.
        /// </summary>
        private BaseDevice pendingConnectionDevice;

        protected override void Awake() {
            base.Awake();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            sensorAnalyticsManager = IoC.Get<ISensorAnalyticsManager>();
        }

        protected override void Start() {
            base.Start();

            // From here on SetSourceType throws, because the type is handed to the view only at
            // this point.
            view = GetComponent<ScanListView>();
            view.SetSourceType(type);

            ReadyToReceiveDeviceInfoData = true;
        }

        protected override void OnDestroy() {
            Toast.Hide(NotificationToastId);
            // A connection still pending when the controller goes away is reported as a failed,
            // user-cancelled attempt.
            if (pendingConnectionDevice != null)
                LogDeviceConnectedByUser(pendingConnectionDevice, type, false, true);
            pendingConnectionDevice = null;
            base.OnDestroy();
        }

        public void ShowAllDevices() {
            // Switching the filter off first means later discoveries skip ignoredDevices entirely;
            // the set is cleared only after the loop because it is being enumerated.
            applyDeviceFilter = false;

            foreach (var device in ignoredDevices)
                AddDiscoveredDeviceToList(device);
            ignoredDevices.Clear();
        }

        private void Update() {
            // Refreshes visible rows at most about twice a second: with frames 0.3 s and 0.6 s
            // after the last refresh, only the second one refreshes and resets the timestamp.
            if (Clock.SecondsSince(updateVisibleItemsTimestamp) > 0.5) {
                view.UpdateVisibleItems();
                updateVisibleItemsTimestamp = Clock.Now;
            }
        }

        public void SetSourceType(DeviceSourceType value) {
            // Start passes type to the view only once, so a later change would leave the view
            // using the old type.
            if (view != null)
                throw new InvalidOperationException("DeviceSourceType must be set before view is initialized");
            type = value;
        }

        /// <summary>
        /// Appends and reloads the whole list, then re-highlights the device currently assigned to
        /// this type, unless a pending connection's row should stay selected.
        /// </summary>
        private void AddDiscoveredDeviceToList(DeviceInfo info) {
            Data.Add(info);
            view.ReloadData();

            if (pendingConnectionDevice == null)
                SelectSourceTypeDeviceItem();
        }

        public void Handle(DeviceDiscoveredMessage message) => UpdateDiscoveredDevices(message.DeviceInfo);

        public void Handle(DeviceInfoChangedMessage message) => UpdateDiscoveredDevices(message.DeviceInfo);

        /// <summary>
        /// Discovery and info-change messages take the same path: an entry already in the list
        /// (matched by IndexOf) is replaced in place without a reload, and a new one goes through
        /// the filter.
        /// </summary>
        private void UpdateDiscoveredDevices(DeviceInfo info) {
            if (Data == null) {
                if (!IsDestroyed) log.Warn("Got message to handle but view not ready yet");
                return;
            }

            // For CyclingSpeedToPower, devices that report Power are never listed, not even after
            // ShowAllDevices.
            if (type == DeviceSourceType.CyclingSpeedToPower && info.SupportedAttributes.Contains(SydenorAttribute.Power))
                return;

            var index = Data.IndexOf(info);
            if (index >= 0) {
                Data[index] = info;
            } else {
                // With the filter on, an info whose SupportedSourceTypes lacks the type flag is
                // parked in ignoredDevices; a later message for it that has the flag removes it
                // from that set and lists it.
                if (applyDeviceFilter) {
                    if (!info.SupportedSourceTypes.HasFlag(type)) { 
                        ignoredDevices.Add(info);
                        return;
                    }
                    ignoredDevices.Remove(info);
                }
                AddDiscoveredDeviceToList(info);
            }
        }

        /// <summary>
        /// Selects the row of the device assigned to this type; for the controller wrappers that is
        /// the row of the wrapped device, and when nothing is assigned no row is selected.
        /// </summary>
        private void SelectSourceTypeDeviceItem() {
            var device = deviceSetManager.GetDevice(type);
            switch (device) {
                case BaseDevice d:
                    view.SelectItem(new ListViewPath(0, Data.IndexOf(d.DeviceInfo)));
                    break;
                case ResistanceController d:
                    view.SelectItem(new ListViewPath(0, Data.IndexOf(d.Device.DeviceInfo)));
                    break;
                case RemoteControlController d:
                    view.SelectItem(new ListViewPath(0, Data.IndexOf(d.Device.DeviceInfo)));
                    break;

                case null:
                    // Intentionally left blank.
                    break;

                default:
                    log.Warn("Unknown device {Name} of {Type}", device.Name, device.GetType());
                    break;
            }
        }

        /// <returns>Returns <c>true</c> if device was successfully set to be used as source for given sensor type.</returns>
        private bool SetConnectedDeviceAsSource(BaseDevice device) {
            // An ArgumentException from SetSource becomes a warning toast, the picked row is
            // deselected, the current source's row reselected and false returned; the finally
            // block runs ReleaseRemovedDevices on both paths.
            try {
                deviceSetManager.SetSource(type, device);
                // Assigning a CyclingPower source also clears the CyclingSpeedToPower source.
                if (type == DeviceSourceType.CyclingPower)
                    deviceSetManager.SetSource(DeviceSourceType.CyclingSpeedToPower, null);
                return true;
            } catch (ArgumentException ex) {
                new Toast(I18n.Settings.Get("deviceAsSourceFailMessage", type.DisplayName()), ToastStyle.Warning) {
                    Id = NotificationToastId, CloseButton = false
                }.Show();
                view.DeselectItem(new ListViewPath(0, Data.IndexOf(device.DeviceInfo)));
                SelectSourceTypeDeviceItem();
                log.Warn(ex, ex.Message);
                return false;
            } finally {
                deviceSetManager.ReleaseRemovedDevices();
            }
        }

        public void ItemSelected(int section, int row) {
            sensorAnalyticsManager.ConnectionStarted();

            // Only one row can be selected, and the picked row is highlighted before its device is
            // created; row indexes Data directly.
            view.AllowsMultipleSelection = false;
            view.SelectItem(new ListViewPath(section, row));

            var device = deviceSetManager.DeviceAdapter.CreateDevice(Data[row]);
            // No device for this info: selection is cleared, a failure toast is shown and nothing
            // becomes pending.
            if (device == null) {
                view.DeselectAllItems();
                new Toast(I18n.Get("ScanListViewDeviceConnectionFailMessage"), ToastStyle.Warning) {
                    Id = NotificationToastId, CloseButton = false
                }.Show();
                return;
            }

            // An already connected device is assigned straight away; this path raises no
            // OnConnectingDeviceChanged and calls no LogDeviceConnectedByUser.
            if (device.ConnectionStatus == DeviceConnectionStatus.Connected) {
                SetConnectedDeviceAsSource(device);
            } else {
                pendingConnectionDevice = device;
                OnConnectingDeviceChanged?.Invoke(pendingConnectionDevice, DeviceConnectionChangeReason.Connecting);
            }
        }

        /// <summary>
        /// Only a settled status of the pending device ends the connection; messages for other
        /// devices and the intermediate Connecting state are ignored.
        /// </summary>
        public void Handle(DeviceConnectionStatusChangedMessage message) {
            if (Data == null || message.Device == null)
                return;
            var changedDevice = message.Device;
            if (changedDevice != pendingConnectionDevice)
                return;
            if (message.Device.ConnectionStatus == DeviceConnectionStatus.Connecting)
                return;

            // On success sourceType gains every source type the device is now assigned to, so
            // analytics reports all of them, not only this controller's type.
            var sourceType = type;
            var successfulConnection = false;
            // A status not matched below still ends the pending connection and is reported as a
            // failure.
            switch (pendingConnectionDevice.ConnectionStatus) {
                case DeviceConnectionStatus.Connected:
                    successfulConnection = SetConnectedDeviceAsSource(pendingConnectionDevice);
                    if (successfulConnection)
                        sourceType |= deviceSetManager.DeviceSet.GetSourceTypesDeviceIsAssignedTo(changedDevice);
                    else if (applyDeviceFilter) {
                        ignoredDevices.Add(changedDevice.DeviceInfo);
                        Data.Remove(changedDevice.DeviceInfo);
                        view.ReloadData();
                    }
                    break;

                case DeviceConnectionStatus.Disconnected:
                case DeviceConnectionStatus.Released:
                    deviceSetManager.ReleaseRemovedDevices();
                    // A BLE device flagged with OutOfChannelConnectFail gets the channel-limit
                    // message instead of the generic failure message.
                    var messageKey = pendingConnectionDevice is BleDevice bleDevice && bleDevice.OutOfChannelConnectFail
                        ? "ScanListViewDeviceMaxChannelsLimit"
                        : "ScanListViewDeviceConnectionFailMessage";
                    new Toast(I18n.Get(messageKey), ToastStyle.Warning) { Id = NotificationToastId, CloseButton = false }.Show();
                    view.DeselectItem(new ListViewPath(0, Data.IndexOf(pendingConnectionDevice.DeviceInfo)));
                    SelectSourceTypeDeviceItem();
                    break;
            }

            LogDeviceConnectedByUser(changedDevice, sourceType, successfulConnection,false);

            // The event carries null because nothing is pending any more; its reason follows the
            // device's connection status, not whether the source assignment succeeded.
            OnConnectingDeviceChanged?.Invoke(null, pendingConnectionDevice.ConnectionStatus == DeviceConnectionStatus.Connected
                ? DeviceConnectionChangeReason.Connected
                : DeviceConnectionChangeReason.Failed);
            pendingConnectionDevice = null;
        }

        public void CancelConnectingToDevice() {
            // Does nothing when no connection is pending; DeviceInfo is read before the field is
            // cleared because the row lookup below needs it.
            if (pendingConnectionDevice == null)
                return;

            var deviceInfo = pendingConnectionDevice.DeviceInfo;
            LogDeviceConnectedByUser(pendingConnectionDevice, type, false, true);
            pendingConnectionDevice = null;
            view.DeselectItem(new ListViewPath(0, Data.IndexOf(deviceInfo)));
            SelectSourceTypeDeviceItem();
            deviceSetManager.ReleaseRemovedDevices();

            OnConnectingDeviceChanged?.Invoke(null, DeviceConnectionChangeReason.Canceled);
        }

        /// <summary>
        /// Sends either a success or a failure report (the latter carrying userCancelled), then in
        /// every case a scan report with the current list and the adapter's interfaces.
        /// </summary>
        private void LogDeviceConnectedByUser(BaseDevice device, DeviceSourceType sourceType, bool connectionSuccessful, bool userCancelled) {
            if (connectionSuccessful)
                sensorAnalyticsManager.CreateAndSendSensorConnectionAsync(sourceType, device.DeviceInfo.Interface, device.Name)
                    .AsyncCall();
            else
                sensorAnalyticsManager.CreateAndSendSensorConnectionFailedAsync(sourceType, device.DeviceInfo.Interface, device.Name, userCancelled)
                    .AsyncCall();
            sensorAnalyticsManager.CreateAndSendSensorScanAsync(Data, deviceSetManager.DeviceAdapter.Interfaces)
                .AsyncCall();
        }
    }
}
