/*
 * Base for remote-control wrappers around one device, giving subclasses a single
 * InvokeOnCommandReceived call that sends a command out to all listeners.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ble;
using PeldaRia.Logging;
using System;

namespace Sydenor.Backend.Device.RemoteControl
{
    public abstract class RemoteControlController : SingleDeviceWrapper, IRemoteControlController
    {
        protected static readonly ILogger Log = SydenorLogger.GetLogger();

        protected RemoteControlController(BaseDevice device, RemoteControlType remoteControlType) : base(device)
        {
            ControlType = remoteControlType;
        }

        public event Action<RemoteControlCommandType> OnCommandReceived;

        public RemoteControlType ControlType { get; }

        protected void InvokeOnCommandReceived(RemoteControlCommandType command)
        {
            // Subscribers of OnCommandReceived run synchronously on the caller's thread before the
            // message is published; messenger handlers get it on a background thread through
            // Caliburn.Micro's PublishOnBackgroundThread.
            Log.Debug("Remote control command received: {type} {Command}", ControlType, command);
            
            OnCommandReceived?.Invoke(command);
            
            messenger.PublishOnBackgroundThread(new RemoteControlCommandReceivedMessage(ControlType, command));
        }
    }
}
