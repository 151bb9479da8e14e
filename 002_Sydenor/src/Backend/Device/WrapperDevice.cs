/*
 * Abstract device built from other devices. The wrapped list is copied to an array at
 * construction, so later changes to the caller's list do not reach SourceDevices, and Release does
 * nothing unless overridden.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device
{
    public abstract class WrapperDevice : AbstractDevice
    {
        public override IEnumerable<BaseDevice> SourceDevices { get; }

        protected WrapperDevice(List<BaseDevice> wrappedDevices, IDeviceEnvironment settings) : base(settings, null)
        {
            SourceDevices = wrappedDevices.ToArray();
        }

        protected internal virtual void Release()
        {
            // noop base implementation
        }
    }
}
