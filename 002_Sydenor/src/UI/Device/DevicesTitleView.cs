/*
 * Title bar of the devices screen: a title, a close button, and a rounded container holding
 * Bluetooth, ANT+ and Wi-Fi status indicators. In Awake the view attaches a
 * DevicesTitleViewController. That controller pushes adapter states in through SetBleState,
 * SetAntState and SetWifiState, which map each state to Connected or Disconnected. Initialize
 * replaces the base close button and builds the indicators. LayoutChildren then sizes the
 * container from the indicators that are active and places it to the left of the close button.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Title;
using Sydenor.UI.StatusBar;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DevicesTitleView : TitleViewBase
    {
        /// <summary>
        /// The gap in pixels around and between indicators inside the container.
        /// </summary>
        private const int Spacing = 8;

        private StatusIndicatorView bluetooth;
        private StatusIndicatorView antPlus;
        private StatusIndicatorView wifiIndicator;
        private UIView container;

        public override int GetHeight()
        {
            // The bar is 100 px tall on mobile and 152 px elsewhere.
            return Platform.IsMobile ? 100 : 152;
        }

        protected override void Awake()
        {
            base.Awake();

            // The controller finds this view with GetComponent, so it must be added to the same
            // GameObject.
            AddComponent<DevicesTitleViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            LabelFactory.Design3.Style(titleLabel, LabelStyles.Uppercase28, Colors.Design3.Text.Default);

            // The base close button is destroyed and replaced with a large dark style. The click
            // handler reads CloseButtonAction when the click happens, so a null action is simply
            // skipped.
            Destroy(CloseButton.gameObject);
            CloseButton = ButtonFactory.Design3.Create(
                transform, 
                nameof(CloseButton), 
                ButtonStyles.Close.LargeDark, 
                null, 
                Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"),
                onClick: () => CloseButtonAction?.Invoke()
                );

            container = UIRect.Create<UIView>(transform, nameof(container));
            container.BackgroundColor = Colors.Design3.Background.Canvas;
            container.Height = 72;
            // A corner radius of float.MaxValue asks for the largest possible rounding on the
            // container.
            container.SetCornerRadius(float.MaxValue);
            
            bluetooth = UIRect.Create<StatusIndicatorView>(container.transform, nameof(bluetooth));
            bluetooth.Set("Images/Design3/Devices/icon-bluetooth");

            antPlus = UIRect.Create<StatusIndicatorView>(container.transform, nameof(antPlus));
            antPlus.Set("Images/Design3/Devices/icon-ant-plus", 40);
            // The ANT+ indicator is active only when the factory reports ANT+ support. When it is
            // inactive, SetAntState ignores updates and the layout leaves it out.
            antPlus.Active = AntDeviceAdapterFactory.AntPlusSupported;

            wifiIndicator = UIRect.Create<StatusIndicatorView>(container.transform, nameof(wifiIndicator));
            wifiIndicator.Set("Images/Design3/Devices/icon-wifi-3");
        }

        public void SetAntState(DeviceAdapterState value)
        {
            // Without ANT+ support, the state is not even mapped, so unexpected ANT states cannot
            // throw here.
            if (!AntDeviceAdapterFactory.AntPlusSupported)
                return;
            
            SetButtonByState(antPlus, value);
        }

        public void SetBleState(DeviceAdapterState value)
        {
            SetButtonByState(bluetooth, value);
        }

        public void SetWifiState(DeviceAdapterState value)
        {
            SetButtonByState(wifiIndicator, value);
        }

        private void SetButtonByState(StatusIndicatorView indicator, DeviceAdapterState value)
        {
            // Any state other than NotReady, Unavailable or On throws. A new
            // DeviceAdapterState value must be mapped here, or the per-frame polling will throw
            // every frame.
            switch (value)
            {
                case DeviceAdapterState.NotReady:
                case DeviceAdapterState.Unavailable:
                    indicator.DeviceStatus = IndicatorViewStatus.Disconnected;
                    break;
                case DeviceAdapterState.On:
                    indicator.DeviceStatus = IndicatorViewStatus.Connected;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            CloseButton.Right = Width - 40;
            CloseButton.CenterY = Height * 0.5f;
            
            // The width is the Bluetooth indicator plus a Spacing on both sides, plus each active
            // indicator's width and one more Spacing. For example, with three active 40 px
            // indicators: 40+16+48+48 = 152.
            container.Width = bluetooth.Width + (Spacing * 2) +
                              (antPlus.Active ? antPlus.Width + Spacing : 0) +
                              (wifiIndicator.Active ? wifiIndicator.Width + Spacing : 0);
            // The container sits 40 px left of the close button, and the title is centred
            // vertically on it.
            container.Right = CloseButton.Left - 40;
            container.CenterY = CloseButton.CenterY;

            titleLabel.CenterY = container.CenterY;

            // Indicators are laid out left to right from one running edge. An inactive ANT+
            // indicator adds nothing, so Wi-Fi then follows Bluetooth directly.
            bluetooth.Left = Spacing;
            var right = bluetooth.Right + Spacing;
            if (antPlus.Active)
            {
                antPlus.Left = right;
                right += antPlus.Width + Spacing;
            }

            if (wifiIndicator.Active)
            {
                wifiIndicator.Left = right;
            }
            
            // The chained assignment centres all three indicators at half of the container's 72 px
            // height.
            antPlus.CenterY = wifiIndicator.CenterY = bluetooth.CenterY = container.Height * 0.5f;
        }
    }
}
