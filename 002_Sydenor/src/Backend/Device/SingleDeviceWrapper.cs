/*
 * Wraps exactly one device. The base WrapperDevice gets a one-item list, and the wrapper reports
 * that device's connection state. Every sample the device raises is recorded as the wrapper's own
 * through RecordSample. Disposal detaches the handler before the base cleanup runs.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Adds behaviour to one device and passes its samples on as its own.
    /// </summary>
    public abstract class SingleDeviceWrapper : WrapperDevice
    {
        protected SingleDeviceWrapper(BaseDevice device)
            : base(new List<BaseDevice> { device ?? throw new ArgumentNullException(nameof(device)) }, null)
        {
            Device = device;
            Device.SampleChanged += OnDeviceSampleChanged;
        }

        public BaseDevice Device { get; }

        public override bool IsConnected => Device.IsConnected;

        private void OnDeviceSampleChanged(object sender, TrainingSample sample) => RecordSample(sample);

        protected override void DoDisposeManaged()
        {
            Device.SampleChanged -= OnDeviceSampleChanged;
            base.DoDisposeManaged();
        }
    }
}
