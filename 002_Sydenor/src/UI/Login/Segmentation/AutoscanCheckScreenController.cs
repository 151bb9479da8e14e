/*
 * Drives the trainer preparation screen from adapter state. It polls the device adapter every
 * frame and tells the screen whether ANT or BLE is on. Its two public methods are the targets of
 * the screen's connect buttons, and each closes this screen before pushing the next one.
 */
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Screens = Sydenor.UI.Common.ScreenSystem.Screens;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckScreenController : AppScreenController
    {
        private AutoscanCheckScreenBase screen;
        /// <summary>
        /// True when at least one interface in interfaces reports On; the desktop screen reads it
        /// while rebuilding its navigation.
        /// </summary>
        public bool IsAnyAdapterOn { get; private set; }
        private DeviceSetManager deviceSetManager;
        /// <summary>
        /// False until the first UpdateState, which lets that first result through to the screen.
        /// </summary>
        private bool stateApplied;

        private readonly ConnectionInterface[] interfaces = { ConnectionInterface.ANT, ConnectionInterface.BLE };

        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<AutoscanCheckScreenBase>();
            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();
            // Called in Start as well so the first state is set before the first Update.
            // The first call always passes the state to the screen, even when adapters are off.
            UpdateState();
        }

        /// <summary>
        /// Polls every frame, and SetState reaches the screen only when the result changes.
        /// </summary>
        protected void Update()
        {
            UpdateState();
        }
        
        public void StartAutoscan()
        {
            screen.Close();
            Screens.Push(UIScreen.CreateScreen<DeviceAutomaticConnectionScreenBase, DeviceAutomaticConnectionScreenDesktop, DeviceAutomaticConnectionScreenMobile, DeviceAutomaticConnectionScreenDesktop>());
        }

        public void StartManualConnection()
        {
            screen.Close();
            Screens.Push(PairedDevicesScreenFactory.CreateScreen(null, true));
        }
        
        private void UpdateState()
        {
            // Any means one adapter being on is enough, so ANT off with BLE on gives true.
            var adapterOn = interfaces.Any(i => deviceSetManager.DeviceAdapter.GetState(i) == DeviceAdapterState.On);
            
            // Skipping unchanged states keeps the screen from reapplying its state, and on desktop
            // rebuilding navigation, every frame.
            if (stateApplied && IsAnyAdapterOn == adapterOn)
                return;

            stateApplied = true;
            IsAnyAdapterOn = adapterOn;

            screen.SetState(IsAnyAdapterOn);
        }
    }
}
