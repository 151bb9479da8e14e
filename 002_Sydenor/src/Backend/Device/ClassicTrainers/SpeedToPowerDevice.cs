using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Tire;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    /// <summary>
    /// A speed sensor on a classic trainer: each speed sample (m/s) also gives a power sample from
    /// the trainer's power curve. The sensor gets the tyre's circumference, so its speed follows the wheel.
    /// </summary>
    public class SpeedToPowerDevice : SingleDeviceWrapper
    {
        private TireSize tireSize;

        public SpeedToPowerDevice(BaseDevice device, ClassicTrainerParameters classicTrainer, TireSize tireSize = null) : base(device)
        {
            ClassicTrainer = classicTrainer;
            SampleChanged += OnSampleChanged;
            Device.ConnectionStatusChanged += OnConnectionStatusChanged;
            InitTireSize(tireSize);
        }

        public ClassicTrainerParameters ClassicTrainer { get; private set; }

        public override SourceDeviceType Type => SourceDeviceType.ClassicTrainer;

        public override DeviceSourceType SupportedSourceTypes => DeviceSourceType.CyclingSpeedToPower;

        /// <summary>
        /// The sensor's attributes and the power it gives.
        /// </summary>
        public override IEnumerable<SydenorAttribute> SupportedAttributes => base.SupportedAttributes.Append(SydenorAttribute.Power).Distinct();

        public void InitTrainer(ClassicTrainerParameters classicTrainer)
        {
            ClassicTrainer = classicTrainer;
        }

        /// <summary>
        /// Sent now and each time the sensor connects again, as a sensor keeps no circumference of its own.
        /// </summary>
        public void InitTireSize(TireSize tireSize)
        {
            this.tireSize = tireSize;
            if (tireSize != null)
            {
                Device.SendCommand(new Command(CommandType.SetCircumference, tireSize.Circumference));
            }
        }

        private void OnConnectionStatusChanged(object sender, DeviceConnectionStatus status)
        {
            if (status == DeviceConnectionStatus.Connected)
            {
                InitTireSize(tireSize);
            }
        }

        private void OnSampleChanged(object sender, TrainingSample sample)
        {
            if (sample.Type != SydenorAttribute.Speed || ClassicTrainer == null)
            {
                return;
            }

            RecordSample(new TrainingSample(SydenorAttribute.Power, ClassicTrainer.PowerAtSpeed(sample.Value * 3.6), Clock.Now));
        }

        protected override void DoDisposeManaged()
        {
            SampleChanged -= OnSampleChanged;
            Device.ConnectionStatusChanged -= OnConnectionStatusChanged;
            base.DoDisposeManaged();
        }
    }
}
