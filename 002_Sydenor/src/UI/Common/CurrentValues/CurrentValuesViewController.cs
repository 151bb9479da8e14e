/*
 * Feeds a current-values view with live data. Awake resolves the device set, settings and profile
 * services, and Start finds the view on the same object and applies settings, state and scale.
 * Update refreshes state and every attribute value about twice a second. It reads values from the
 * rider when one is set and from the device set otherwise, and forwards braking events every frame
 * for route riders. Settings and scale messages update the cached power mode and the view scale.
 */
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Extensions;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using System;
using Caliburn.Micro;
using Sydenor.UI.Common.CurrentValues;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesViewController : ViewController, IHandle<UserSettingsRemoteChangedMessage>, IHandle<UIScaleChangedMessage>
    {
        private PowerUnit powerDisplayMode;
        private DeviceSetManager deviceSetManager;
        private IUserSettingsManager userSettingsManager;
        private IUserProfileManager userProfileManager;
        private CurrentValuesViewBase view;
        /// <summary>
        /// Time of the last value refresh. Update compares it with Clock so that refreshes run only
        /// after more than half a second has passed.
        /// </summary>
        private TimeSpan updateValueTimestamp;

        public SydenorRider SydenorRider { get; set; }
        public bool SpectatorMode { get; set; }

        protected override void Awake()
        {
            base.Awake();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
        }

        protected override void Start()
        {
            base.Start();

            // The view adds this controller in its own Awake, so GetComponent finds it on the same
            // object.
            view = GetComponent<CurrentValuesViewBase>();

            UpdateUserSettings(userSettingsManager.GetRemoteSettings());
            UpdateState();
            UpdateScale();
        }

        protected void Update()
        {
            if (Clock.SecondsSince(updateValueTimestamp) > 0.5)
            {
                UpdateState();
                UpdateValue(UiSydenorAttribute.Power);
                UpdateValue(UiSydenorAttribute.PowerZone);
                UpdateValue(UiSydenorAttribute.Speed);
                UpdateValue(UiSydenorAttribute.Cadence);
                UpdateValue(UiSydenorAttribute.HeartRate);
                UpdateValue(UiSydenorAttribute.HeartRateZone);
                UpdateValue(UiSydenorAttribute.Distance);
                // Ftp and WKG share one label in CurrentValuesView, so only the figure for the
                // chosen power mode is sent.
                if (powerDisplayMode == PowerUnit.Ftp)
                {
                    UpdateValue(UiSydenorAttribute.Ftp);
                }
                else
                {
                    UpdateValue(UiSydenorAttribute.WKG);
                }

                updateValueTimestamp = Clock.Now;
            }

            // Braking runs outside the throttle because its slide animation steps by frame time
            // and must move every frame.
            if (SydenorRider is BaseRouteRider baseRouteRider)
            {
                view.UpdateBraking(baseRouteRider.BrakingEvent, baseRouteRider.BrakingEventTime);
            }
        }

        protected void UpdateUserSettings(UserSettingsDataRemote settingsData)
        {
            powerDisplayMode = settingsData.PowerUnit;
        }

        private void UpdateState()
        {
            // The overlay shows when not spectating and either there is no bike device set or it
            // has no power source.
            var active = !SpectatorMode && deviceSetManager.BikeDeviceSet?.PowerSource == null;
            view.ShowConnectButton(active);
            view.SetUnits(userProfileManager.GetUser().UnitSystem);
            if (view is CurrentValuesView currentMetricsView)
            {
                currentMetricsView.SetPowerUnit(powerDisplayMode);
            }
        }

        private void UpdateValue(UiSydenorAttribute attribute)
        {
            // Distance comes only from a RealRider and is always marked supported.
            // CurrentValuesView registers no Distance label, so the view drops it there.
            if (attribute == UiSydenorAttribute.Distance)
            {
                if (SydenorRider is RealRider realRider)
                {
                    view.UpdateValue(attribute, realRider.Distance, true);
                }
                return;
            }

            double value;
            bool support;
            // A real rider computes values with the user's zones, any other rider uses its own
            // data, and with no rider the device set computes them from the user and zones.
            if (SydenorRider is RealRider realRider2)
            {
                value = realRider2.GetCurrentValue(attribute, userProfileManager.GetUserZones(), out support);
            }
            else if (SydenorRider != null)
            {
                value = SydenorRider.GetCurrentValue(attribute, out support);
            }
            else
            {
                value = deviceSetManager.GetCurrentValue(attribute, userProfileManager.GetUser(), userProfileManager.GetUserZones(), out support);
            }
            view.UpdateValue(attribute, value, support);
        }

        private void UpdateScale()
        {
            // Inside a training screen the view stays at scale 1; elsewhere it uses the UI scale
            // from local settings.
            var scale = GetComponentInParent<TrainingScreenBase>() == null ? userSettingsManager.GetLocalSettings().UIScale : 1f;
            
            view.SetScaleXY(scale);
        }

        public void Handle(UserSettingsRemoteChangedMessage message)
        {
            // Only caches the mode; the view's icon and the Ftp or WKG choice follow at the next
            // throttled refresh.
            UpdateUserSettings(message.Data);
        }

        public void Handle(UIScaleChangedMessage message)
        {
            UpdateScale();
        }
    }
}
