/*
 * A remote control with its connection state and its type, raising an event with each command it
 * receives.
 */
using System;

namespace Sydenor.Backend.Device.RemoteControl
{
    public interface IRemoteControlController
    {
        public bool IsConnected { get; }

        public event Action<RemoteControlCommandType> OnCommandReceived;

        RemoteControlType ControlType { get; }
    }
}
