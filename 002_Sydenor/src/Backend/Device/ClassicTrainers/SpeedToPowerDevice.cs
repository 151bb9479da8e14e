using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    /// <summary>
    /// A speed sensor on a classic trainer: each speed sample (m/s) also gives a power sample from
    /// the trainer's power curve.
    /// </summary>
    public class SpeedToPowerDevice : SingleDeviceWrapper
    {
        public SpeedToPowerDevice(BaseDevice device, ClassicTrainerParameters classicTrainer) : base(device)
        {
            ClassicTrainer = classicTrainer;
            SampleChanged += OnSampleChanged;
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
            base.DoDisposeManaged();
        }
    }
}
