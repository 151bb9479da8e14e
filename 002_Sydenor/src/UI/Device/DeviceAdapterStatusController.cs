/*
 * Every 10 seconds, checks whether the ANT and BLE adapters are usable and shows one of three
 * error toasts: both off, ANT only, or BLE only. When both are fine, it hides them all. A missing
 * BLE adapter counts as not ready. ANT also counts as ready when the main adapter already lists a
 * device on the ANT interface, even if the ANT adapter is not on. The toasts use the message key
 * as their Id, so they can be checked and hidden by key, and all three are hidden when the
 * component is disabled or destroyed.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Checks the state of ANT and BLE and shows a toast notification when they are off.
    /// When only one communication protocol is turned off, the message differs.
    /// </summary>
    public class DeviceAdapterStatusController : UnityEngine.MonoBehaviour
    {
        private AntDeviceAdapter antDeviceAdapter;
        private BleDeviceAdapter bleDeviceAdapter;
        private MainDeviceAdapter deviceAdapter;

        private System.TimeSpan updateTimestamp;
        
        /// <summary>
        /// Picks the first ANT and the first BLE adapter from the main adapter; either can stay
        /// null if there is none.
        /// </summary>
        private void Awake()
        {
            deviceAdapter = IoC.Get<MainDeviceAdapter>();

            antDeviceAdapter =
                deviceAdapter.GetAdapters(adapter => adapter is AntDeviceAdapter).FirstOrDefault() as AntDeviceAdapter;

            bleDeviceAdapter =
                deviceAdapter.GetAdapters(adapter => adapter is BleDeviceAdapter).FirstOrDefault() as BleDeviceAdapter;
        }

        private void Update()
        {
            // Throttles the checks to one every 10 seconds, measured from the last check.
            if (Clock.SecondsSince(updateTimestamp) < 10)
            {
                return;
            }
            
            updateTimestamp = Clock.Now;
            
            // A null adapter gives null, which is not equal to On, so it counts as not ready.
            bool bleReady = bleDeviceAdapter?.State == DeviceAdapterState.On;
            // Any ANT device in the main adapter's device list is enough for ANT to count as
            // ready.
            bool antReady = antDeviceAdapter?.State == DeviceAdapterState.On ||
                            deviceAdapter.GetDevices().Any(d =>
                                d.DeviceInfo.Interface == ConnectionInterface.ANT);

            if (!antReady && !bleReady)
            {
                ShowBothFailure();
            }
            else if (!antReady)
            {
                ShowAntFailure();
            }
            else if (!bleReady)
            {
                ShowBleFailure();
            }
            else
            {
                HideMessage();
            }
        }

        /// <summary>
        /// Hides the toasts so no error message stays on screen after this component stops.
        /// </summary>
        private void OnDisable()
        {
            HideMessage();
        }

        private void OnDestroy()
        {
            HideMessage();
        }

        private void ShowBothFailure()
        {
            ShowMessage("adapterAntBleTurnedOffError");
        }

        private void ShowBleFailure()
        {
            ShowMessage("adapterBleTurnedOffError");
        }

        private void ShowAntFailure()
        {
            ShowMessage("adapterAntTurnedOffError");
        }

        /// <summary>
        /// When the toast for this key is already shown, nothing is done, so the 10-second checks
        /// do not rebuild it. Otherwise all three adapter toasts are hidden first, so only one
        /// message is visible at a time.
        /// </summary>
        private void ShowMessage(string messageKey)
        {
            if (Toast.IsShown(messageKey))
            {
                return;
            }
            
            HideMessage();
            
            // The key is used both to look up the translated text and as the toast Id that IsShown
            // and Hide match against.
            Toast toast = new(I18n.Settings.Get(messageKey), ToastStyle.Error)
            {
                Id = messageKey
            };
            
            toast.Show(hideTimeout: System.TimeSpan.Zero);
        }

        private void HideMessage()
        {
            Toast.Hide("adapterAntBleTurnedOffError");
            Toast.Hide("adapterBleTurnedOffError");
            Toast.Hide("adapterAntTurnedOffError");
        }
    }
}
