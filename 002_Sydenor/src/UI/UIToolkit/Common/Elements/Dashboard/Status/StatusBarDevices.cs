/*
 * Shows connection lights for the trainer, cadence, heart-rate and shifting devices and for the
 * companion app. It polls the bike device set and the companion state every 500 ms, and it also
 * reacts to companion connection messages. The constructor looks up the services, binds each
 * indicator to its named element, and wires the background to the paired-devices screen and the
 * button to the companion link. Status passes only write USS classes on the indicators. A separate
 * blink timer toggles a shared "blink" class on every light in step. Compact mode decides whether
 * the companion button or the companion light is shown.
 */
using QRDialog = Sydenor.UI.UIToolkit.Common.Dialogs.QRDialog;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.CompApp;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
  public class StatusBarDevices : StatusBarItem,
    IHandle<CompAppConnectionMessage>
  {
    /// <summary>
    /// Opened directly when an external browser is allowed; otherwise it is encoded into a QR
    /// dialog.
    /// </summary>
    private const string CompanionAppUrl = "https://links.example/companion-app";

    private readonly DeviceSetManager deviceSetManager;
    private readonly CompAppHub compAppHub;
    private readonly CompAppLoginManager compAppLoginManager;
    private readonly DeviceIndicator trainer;
    private readonly DeviceIndicator cadence;
    private readonly DeviceIndicator heartRate;
    private readonly DeviceIndicator shifting;
    private readonly DeviceIndicator companion;
    /// <summary>
    /// Used only by the blink timer, so every light gets the same blink state.
    /// </summary>
    private readonly List<DeviceIndicator> allIndicators;
    private readonly Button companionButton;

    /// <summary>
    /// Updated only through CompactModeChanged, which uses it to skip switches that don't change
    /// the value.
    /// </summary>
    private bool compactMode;
    /// <summary>
    /// Kept so that a later attach resumes the existing schedules instead of adding a second pair
    /// on the same root.
    /// </summary>
    private IVisualElementScheduledItem blinkTimer;
    private IVisualElementScheduledItem statusTimer;

    public StatusBarDevices(VisualElement root)
      : base(root)
    {
      deviceSetManager = IoC.Get<DeviceSetManager>();
      compAppHub = IoC.Get<CompAppHub>();
      compAppLoginManager = IoC.Get<CompAppLoginManager>();
      trainer = new DeviceIndicator(root.AssertQ("Trainer"));
      cadence = new DeviceIndicator(root.AssertQ("Cadence"));
      heartRate = new DeviceIndicator(root.AssertQ("HeartRate"));
      shifting = new DeviceIndicator(root.AssertQ("Shifting"));
      companion = new DeviceIndicator(root.AssertQ("Companion"));
      companionButton = root.AssertQ<Button>("CompanionButton");
      allIndicators = new List<DeviceIndicator>
      {
        trainer,
        cadence,
        heartRate,
        shifting,
        companion
      };

      VisualElement click = root.AssertQ("Background");
      click.Clicked(() => { Screens.NavigateTo(new BasicScreenAddress(ScreenType.PairedDevices)); });
      companionButton.Clicked(ClickedCompApp);
      NavigableElements = new List<VisualElement>
      {
        click,
        companionButton
      };

      // The lookup uses Q rather than AssertQ, because the base StatusBarItem already logs when
      // this element is missing. Setting the switch function routes later compact changes here.
      var responsiveElement = root.Q<ResponsiveElement>();
      responsiveElement.CustomCompactModeSwitchFunc = CompactModeChanged;

      compactMode = responsiveElement.CompactMode;

      // The callback covers attaching later, and the panel check below covers a root that is
      // already attached, for which this event has already passed.
      root.RegisterCallback<AttachToPanelEvent>(_ => { OnAttachToPanel(); });

      if (root.panel != null)
      {
        OnAttachToPanel();
      }

      // Runs one pass at once so the indicators are right before the first 500 ms tick.
      TriggerStatusUpdate();
    }

    private void OnAttachToPanel()
    {
      // A non-null blinkTimer means both timers were created on an earlier attach.
      if (blinkTimer != null)
      {
        blinkTimer.Resume();
        statusTimer.Resume();
        return;
      }

      // With a 500 ms interval, each light is half a second with "blink" and half a second
      // without.
      blinkTimer = Root.schedule.Execute(IndicatorBlink).Every(500);
      statusTimer = Root.schedule.Execute(TriggerStatusUpdate).Every(500);
    }

    private void TriggerStatusUpdate()
    {
      UpdateDeviceSetConnectionStatus(deviceSetManager.BikeDeviceSet);

      // A missing login manager counts as not connected.
      var compAppConnected = compAppLoginManager?.IsCompAppConnected() ?? false;
      UpdateCompanionAppConnectionStatus(compAppHub.CompAppConnectionState, compAppConnected);
    }

    private void UpdateDeviceSetConnectionStatus(BikeDeviceSet bikeDeviceSet)
    {
      // A missing source reports Released, which clears both the connected and the connecting
      // class.
      trainer.SetStatus(bikeDeviceSet.PowerSource?.ConnectionStatus ?? DeviceConnectionStatus.Released);
      cadence.SetStatus(bikeDeviceSet.CadenceSource?.ConnectionStatus ?? DeviceConnectionStatus.Released);
      heartRate.SetStatus(bikeDeviceSet.HeartRateSource?.ConnectionStatus ?? DeviceConnectionStatus.Released);

      // When the set is not compatible with virtual shifting, the shifting element is hidden, but
      // its status is still written.
      shifting.Display = bikeDeviceSet.VirtualShiftingCompatible;
      shifting.SetStatus(bikeDeviceSet.RemoteControlController?.ConnectionStatus ?? DeviceConnectionStatus.Released);
    }

    private void UpdateCompanionAppConnectionStatus(CompAppState state, bool compAppConnected)
    {
      // Only Connected lights the companion. Disconnected has no case of its own in SetStatus, so
      // it falls to the default branch.
      companion.SetStatus(state == CompAppState.Connected
        ? DeviceConnectionStatus.Connected
        : DeviceConnectionStatus.Disconnected);

      // On a wide layout with the app not yet connected, the button shows and the light hides. In
      // compact mode, or once the app is connected, the reverse holds. Exactly one of the two is
      // visible.
      var showOption = !compactMode && !compAppConnected;
      companionButton.SetDisplay(showOption);
      companion.Display = !showOption;
    }

    private void IndicatorBlink()
    {
      // Reads the trainer's light as the reference and writes the flipped value to all five
      // indicators, which brings any light that differs back into phase.
      bool state = !trainer.BlinkingLightOn;
      allIndicators.ForEach(x => { x.BlinkingLightOn = state; });
    }

    private void CompactModeChanged(bool compactModeSet)
    {
      // An unchanged value is ignored, which saves a redundant status pass.
      if (compactModeSet == compactMode)
      {
        return;
      }

      compactMode = compactModeSet;
      TriggerStatusUpdate();
    }

    private void ClickedCompApp()
    {
      if (AppConfig.CanUseExternalBrowser)
      {
        UIUtils.OpenUrl(CompanionAppUrl);
        return;
      }

      // The localized message gets the URL as its format argument.
      var qrViewModel = QRDialogViewModelFactory.CreateFromStringUrl(CompanionAppUrl,
        I18n.Get("QRDialogMessage", new object[] { CompanionAppUrl }));
      var dialog = QRDialog.Create(qrViewModel);
      // With no parent screen, the dialog is created but never shown.
      ParentScreen?.ShowDialog(dialog);
    }

    void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
    {
      // The first Connected message is recorded with the login manager. This call then uses true
      // directly instead of querying again.
      var compAppConnected = compAppLoginManager.IsCompAppConnected();
      if (!compAppConnected && message.Action == CompAppState.Connected)
      {
        compAppLoginManager.SetCompAppContected();
        compAppConnected = true;
      }

      UpdateCompanionAppConnectionStatus(message.Action, compAppConnected);
    }

    /// <summary>
    /// Wraps one device element and its child "Indication" light. State lives only in the
    /// "connected", "connecting" and "blink" classes, so the styles decide how each looks.
    /// </summary>
    private class DeviceIndicator
    {
      private readonly VisualElement image;
      private readonly VisualElement light;

      public bool BlinkingLightOn
      {
        get => light.ClassListContains("blink");
        set => light.EnableInClassList("blink", value);
      }


      /// <summary>
      /// Shows or hides the whole device element, not just the light.
      /// </summary>
      public bool Display
      {
        get => image.GetDisplay();
        set => image.SetDisplay(value);
      }

      public DeviceIndicator(VisualElement root)
      {
        image = root;
        light = root.AssertQ("Indication");
      }

      public void SetStatus(DeviceConnectionStatus status)
      {
        // Connecting and Connected each set exactly one of the two classes. Released, and any
        // other value, clears both.
        switch (status)
        {
          case DeviceConnectionStatus.Connecting:
            image.EnableInClassList("connected", false);
            image.EnableInClassList("connecting", true);
            break;
          case DeviceConnectionStatus.Connected:
            image.EnableInClassList("connected", true);
            image.EnableInClassList("connecting", false);
            break;
          case DeviceConnectionStatus.Released:
          default:
            image.EnableInClassList("connected", false);
            image.EnableInClassList("connecting", false);
            break;
        }
      }
    }
  }
}
