/*
 * Keeps a ConnectionStatusView up to date. Awake resolves the device set manager, the
 * companion-app hub and the login manager. Start finds the view, pushes the first device and
 * companion-app state, and publishes CompAppRefreshedMessage. After that, Update polls the device
 * set twice a second. Companion-app connection messages update only the companion-app part and
 * publish a level-progress refresh message.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.CompApp;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.StatusBar
{
    public class ConnectionStatusViewController : ViewController, IHandle<CompAppConnectionMessage>
    {
        private DeviceSetManager deviceSetManager;
        private CompAppHub compAppHub;
        private ConnectionStatusView view;
        /// <summary>
        /// The time of the last device poll, compared with Clock.Now; it starts at the default zero
        /// value.
        /// </summary>
        private TimeSpan updateValueTimestamp;
        private CompAppLoginManager compAppLoginManager;

        protected override void Awake()
        {
            base.Awake();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            compAppHub = IoC.Get<CompAppHub>();
            compAppLoginManager = IoC.Get<CompAppLoginManager>();
        }

        protected override void Start()
        {
            // The connection flag is read before the destroyed check and falls back to false when
            // no login manager was resolved.
            var companionAppConnected = compAppLoginManager?.IsCompAppConnected() ?? false;
            // Unity's overloaded equality treats a destroyed component as null, so this returns
            // before the view is touched.
            if (this == null)
            {
                return;
            }

            base.Start();

            view = GetComponent<ConnectionStatusView>();
            view.UpdateDeviceSetConnectionStatus(deviceSetManager.BikeDeviceSet);
            view.UpdateCompanionAppConnectionStatus(compAppHub.CompAppConnectionState, companionAppConnected);

            messenger.PublishOnCurrentThread(new CompAppRefreshedMessage());
        }

        protected void Update()
        {
            // The device set is polled rather than followed by messages, at most once every half
            // second.
            if (Clock.SecondsSince(updateValueTimestamp) > .5f)
            {
                // The view is still null if Start returned early, so the null-conditional skips
                // the update.
                view?.UpdateDeviceSetConnectionStatus(deviceSetManager.BikeDeviceSet);
                updateValueTimestamp = Clock.Now;
            }
        }

        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            if (IsDestroyed || compAppLoginManager == null)
                return;

            var companionAppConnected = compAppLoginManager.IsCompAppConnected();
            // When a Connected state arrives before the login manager knows of a connection, the
            // connection is recorded and treated as connected for this update.
            if (!companionAppConnected && message.Action == CompAppState.Connected)
            {
                compAppLoginManager.SetCompAppContected();
                companionAppConnected = true;
            }
            
            view.UpdateCompanionAppConnectionStatus(message.Action, companionAppConnected);
            
            messenger.PublishOnCurrentThread(new LevelProgressViewRefreshedMessage());
        }
    }
}
