/*
 * Dialog base that resolves the event aggregator and the app-state provider from IoC. It
 * subscribes to messages on the UI thread only when a subclass implements IHandle.
 */
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.AppState;
using System;

namespace Sydenor.UI.UIToolkit.Common.Dialogs {
  public abstract class UitkSignalDialog : UitkDialog {

    protected readonly ISignalRAppStateProvider appStateProvider;
    protected readonly IEventAggregator messenger;

    public UitkSignalDialog() : base() {
      messenger = IoC.Get<IEventAggregator>();

      if (this is IHandle) {
        messenger?.SubscribeBeginOnUIThread(this);
      }

      appStateProvider = IoC.Get<ISignalRAppStateProvider>();
    }

    protected virtual void CloseAnd(Action action) {
      // Unsubscribes before closing, so the dialog stops receiving messages before its action
      // runs.
      messenger?.Unsubscribe(this);
      Close();
      action?.Invoke();
    }
  }
}
