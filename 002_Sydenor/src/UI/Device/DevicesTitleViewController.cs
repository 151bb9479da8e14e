/*
 * Keeps DevicesTitleView's adapter indicators in step with DeviceSetManager's adapter. It reads
 * the BLE, ANT and WFTNP interface states and forwards each one to the matching view setter. Start
 * sets the first state and Update repeats it every frame, so no adapter events are needed.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Caliburn.Micro;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Device
{
    public class DevicesTitleViewController : ViewController
    {
        private DeviceSetManager deviceSetManager;
        private DevicesTitleView view;
    
        protected override void Awake()
        {
            base.Awake();

            // DevicesTitleView adds this component in its own Awake, so the view is on the same
            // GameObject.
            view = GetComponent<DevicesTitleView>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();
        
            view.SetBleState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.SetAntState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
            view.SetWifiState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.WFTNP));
        }
        
        protected void Update()
        {
            // This polling has no throttle and runs every frame. Any state the view cannot map
            // raises an exception on every frame.
            view.SetBleState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.SetAntState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
            view.SetWifiState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.WFTNP));
        }
    }
}
