using System;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// A simulated rider on a trainer: once a second it reports power around the power seed (or
    /// exactly the seed when constant), a cadence and a heart rate that follow the power.
    /// </summary>
    public class SimulatorDevice : BaseDevice
    {
        private readonly Random random = new();
        private readonly Timer timer;

        public SimulatorDevice(DeviceInfo deviceInfo, IDeviceEnvironment settings, IEventAggregator messenger = null)
            : base(deviceInfo, settings, messenger)
        {
            ConnectionStatus = DeviceConnectionStatus.Connected;
            timer = new Timer(_ => Tick(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public int PowerSeed { get; set; } = 200;

        public bool ConstantPower { get; set; }

        public override bool SendCommand(Command command)
        {
            command?.InvokeAction(CommandResponseCode.NotSupported);
            return false;
        }

        private void Tick()
        {
            if (Disposed)
            {
                return;
            }

            var power = ConstantPower ? PowerSeed : Math.Max(0, PowerSeed + random.Next(-10, 11));
            RecordValue(SydenorAttribute.Power, power);
            RecordValue(SydenorAttribute.Cadence, power > 0 ? 80 + power / 50 : 0);
            RecordValue(SydenorAttribute.HeartRate, 90 + power / 5);
        }

        protected override void DoDisposeManaged()
        {
            timer.Dispose();
            base.DoDisposeManaged();
        }
    }
}
