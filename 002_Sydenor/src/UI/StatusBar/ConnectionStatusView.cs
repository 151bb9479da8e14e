/*
 * Draws a horizontal strip of connection indicators for power, cadence, heart rate, virtual
 * shifting and the companion app, plus a companion-app download button. A
 * ConnectionStatusViewController pushes state in through UpdateDeviceSetConnectionStatus and
 * UpdateCompanionAppConnectionStatus. Changes that alter the measured width raise ContentUpdated,
 * so a parent can measure again. LayoutChildren raises NeedsNavigationUpdate when the download
 * button appears or disappears. The content list holds every child in creation order, and that
 * order is their left-to-right order.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Responsive;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.StatusBar
{
    public class ConnectionStatusView : UIButton, ISupportCompactWidth
    {
        private const int Spacing = 8;
        private const int Inset = 4;

        /// <summary>
        /// The preferred width can include the download button in place of the companion-app
        /// indicator, while the compact width always measures the indicator.
        /// </summary>
        public float PreferredWidth => GetWidth(false);
        public float CompactWidth => GetWidth(true);

        private StatusIndicatorView powerIndicator = null!;
        private StatusIndicatorView cadenceIndicator = null!;
        private StatusIndicatorView heartRateIndicator = null!;
        private StatusIndicatorView shiftingIndicator = null!;
        private StatusIndicatorView compAppIndicator = null!;
        private SimpleButton compAppButton = null!;
        
        private bool showCompAppButton;

        /// <summary>
        /// Holds the indicators and the download button; both GetWidth and LayoutChildren walk it.
        /// </summary>
        private readonly List<UIRect> content = new();

        public Action ContentUpdated;
        public Action NeedsNavigationUpdate;
        
        private bool virtualShiftingCompatible;

        /// <summary>
        /// The setter acts only on a real change. It raises ContentUpdated and requests a new
        /// layout because the shifting indicator's presence changes the width.
        /// </summary>
        private bool VirtualShiftingCompatible
        {
            get => virtualShiftingCompatible;
            set
            {
                if (virtualShiftingCompatible != value)
                {
                    virtualShiftingCompatible = value;
                    ContentUpdated?.Invoke();
                    NeedsLayoutChildren = true;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            AddComponent<ConnectionStatusViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            AddComponent<MouseOverPointer>();

            BackgroundColor = Colors.Design3.NonContextual.DarkInkBlue.Default;

            // Create status indicators
            powerIndicator = AddIndicator("Images/Design3/MainScreen/StatusBar/icon-power");
            cadenceIndicator = AddIndicator("Images/Design3/MainScreen/StatusBar/icon-cadence");
            heartRateIndicator = AddIndicator("Images/Design3/MainScreen/StatusBar/icon-pulse");
            shiftingIndicator = AddIndicator("Images/Design3/MainScreen/StatusBar/icon-handlebars");
            compAppIndicator = AddIndicator("Images/Design3/MainScreen/StatusBar/icon-compapp");

            // Create download button
            compAppButton = CreateCompAppButton();
            // The download button stays out of the measured width until
            // UpdateCompanionAppConnectionStatus reports that no companion app is connected.
            showCompAppButton = false;
        }

        private StatusIndicatorView AddIndicator(string iconPath)
        {
            // Each indicator is added to content as it is created, so the calls in Initialize set
            // the display order.
            var indicator = Create<StatusIndicatorView>(transform);
            indicator.Set(iconPath);
            content.Add(indicator);
            return indicator;
        }

        private SimpleButton CreateCompAppButton()
        {
            // On tvOS, or the editor running as tvOS, the button shows a QR dialog; on other
            // platforms it opens the download page in a browser.
            var button = ButtonFactory.Design3.Create(
                transform,
                "compAppButton",
                ButtonStyles.CompAppDownloadButton,
                I18n.Get("DownloadCompAppButton"),
                Resources.Load<Sprite>("Images/Design3/MainScreen/StatusBar/icon-compapp"),
                true,
                AppConfig.TvOsOrEditorTvOs
                    ? DisplayCompAppDialog
                    : () => UIUtils.OpenUrl("https://companion-app.example/download"));
            
            // I don't know why TMP doesn't support auto wrapping in this context...
            button.Label.EnableWordWrapping = true;
            button.Label.Alignment = TextAnchor.MiddleLeft;
            button.Label.RichText = true;
            
            // The button is sized from its label before it is added, so GetWidth can read its
            // width straight away.
            button.SetPreferredSize();
            content.Add(button);
            NeedsLayoutChildren = true;
            return button;
        }
        
        private static void DisplayCompAppDialog()
        {
            // The dialog is created with no parent transform and is then shown through
            // DialogExtension.
            var compAppDialog = Create<QRDialog>(null);
            compAppDialog.SetData(QRDialogViewModelFactory.CreateCompanionApp());
            DialogExtension.ShowDialog(compAppDialog);
        }

        protected float GetWidth(bool withoutCompAppButton)
        {
            // Before Initialize has filled content, the width is 0.
            if (content == null || content.Count == 0)
            {
                return 0f;
            }
            // Only the indicators are taken here; the download button is added back below only
            // when it should be measured.
            var notCompactContent = content.OfType<StatusIndicatorView>().ToList<UIRect>();
            if (showCompAppButton && !withoutCompAppButton)
            {
                notCompactContent.Remove(compAppIndicator);
                notCompactContent.Add(compAppButton);
            }
            if (!VirtualShiftingCompatible)
            {
                notCompactContent.Remove(shiftingIndicator);
            }
            // Each item counts its width plus spacing, one trailing spacing is taken off, and an
            // inset is added on both sides. For example, four 40-wide indicators give 4*(40+8) - 8
            // + 8 = 192.
            return notCompactContent.Sum(x => x.Width + Spacing) - Spacing + Inset * 2;
        }

        public List<UIButton> GetNavigationButtons()
        {
            // Only active UIButton items are returned, so the result changes when LayoutChildren
            // toggles the download button.
            return content.OfType<UIButton>().Where(item => item.Active).ToList();
        }

        public void UpdateDeviceSetConnectionStatus(BikeDeviceSet bikeDeviceSet)
        {
            // A missing source is shown as disconnected.
            powerIndicator.DeviceStatus = MapDeviceConnectionStatus(bikeDeviceSet.PowerSource?.ConnectionStatus ?? DeviceConnectionStatus.Disconnected);
            cadenceIndicator.DeviceStatus = MapDeviceConnectionStatus(bikeDeviceSet.CadenceSource?.ConnectionStatus ?? DeviceConnectionStatus.Disconnected);
            heartRateIndicator.DeviceStatus = MapDeviceConnectionStatus(bikeDeviceSet.HeartRateSource?.ConnectionStatus ?? DeviceConnectionStatus.Disconnected);

            // The compatibility flag is set first, so the shifting indicator's status is only read
            // and updated when it will be shown.
            VirtualShiftingCompatible = bikeDeviceSet.VirtualShiftingCompatible;

            if (VirtualShiftingCompatible)
            {
                shiftingIndicator.DeviceStatus = MapDeviceConnectionStatus(bikeDeviceSet.RemoteControlController?.Device?.ConnectionStatus ?? DeviceConnectionStatus.Disconnected);
            }
        }
        
        public void UpdateCompanionAppConnectionStatus(CompAppState state, bool compAppConnected)
        {
            // Only CompAppState.Connected lights the indicator; every other state shows as
            // disconnected.
            compAppIndicator.DeviceStatus = state == CompAppState.Connected
                ? IndicatorViewStatus.Connected
                : IndicatorViewStatus.Disconnected;

            // The button flag is the inverse of compAppConnected, so equality here means the flag
            // is about to flip. For example, if the flag is false and the app is not connected,
            // the flag becomes true and ContentUpdated fires.
            if (showCompAppButton == compAppConnected)
            {
                showCompAppButton = !compAppConnected;
                ContentUpdated?.Invoke();
            }
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // When the view is wider than its compact width, the download button is shown and the
            // companion-app indicator is hidden; otherwise the reverse.
            bool notCompact = Width > CompactWidth;
            if (compAppButton.Active != notCompact)
            {
                compAppButton.Active = compAppIndicator.Hidden = notCompact;
                // Navigation is rebuilt only when the button's visibility actually flips, because
                // GetNavigationButtons depends on it.
                NeedsNavigationUpdate?.Invoke();
            }
            // An inactive shifting indicator drops out of the layout pass below.
            shiftingIndicator.Active = VirtualShiftingCompatible;

            compAppButton.Height = Height - Inset * 2;
            compAppButton.CornerRadius = CornerRadius;

            // Only active items are placed, left-aligned and separated by Spacing, inside the
            // view's full bounds.
            HorizontalLayout.LayoutGroup(content.Where(item => item.Active), new Rect(0, 0, Width, Height), Spacing,
                HorizontalAlignment.Left);
        }

        private static IndicatorViewStatus MapDeviceConnectionStatus(DeviceConnectionStatus deviceStatus)
        {
            // Released counts as disconnected; any value not listed throws.
            return deviceStatus switch
            {
                DeviceConnectionStatus.Connecting => IndicatorViewStatus.Connecting,
                DeviceConnectionStatus.Connected => IndicatorViewStatus.Connected,
                DeviceConnectionStatus.Disconnected => IndicatorViewStatus.Disconnected,
                DeviceConnectionStatus.Released => IndicatorViewStatus.Disconnected,
                _ => throw new ArgumentOutOfRangeException(nameof(deviceStatus), deviceStatus, null)
            };
        }
    }
}
