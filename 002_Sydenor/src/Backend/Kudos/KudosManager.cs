using System;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.User;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Kudos
{
    /// <summary>
    /// Kudos of the current multiplayer session: whether they are allowed, sending them at most
    /// once per cooldown, and handing received ones on as KudosReceivedMessage. The session is set
    /// in SetNewSession; without one no kudos are allowed.
    /// </summary>
    public class KudosManager
    {
        private static readonly TimeSpan SendCooldown = TimeSpan.FromSeconds(3);

        private readonly ISignalRAppStateProvider appStateProvider;
        private readonly IUserSettingsManager userSettingsManager;
        private Action<KudosType> send;
        private TimeSpan? lastSentTimestamp;

        public KudosManager(ISignalRAppStateProvider appStateProvider, IUserSettingsManager userSettingsManager)
        {
            this.appStateProvider = appStateProvider;
            this.userSettingsManager = userSettingsManager;
        }

        public event Action<bool> CanSendKudosChanged;

        public bool CanSendKudos => send != null;

        /// <summary>
        /// Allowed while a session runs; with checkHideNetRiders, not while the user hides the other riders.
        /// </summary>
        public bool AreKudosAllowed(bool checkHideNetRiders = true)
            => send != null && !(checkHideNetRiders && userSettingsManager.GetLocalSettings().HideNetRiders);

        public SendKudosResult SendKudos(KudosType type = KudosType.Kudos)
        {
            if (!AreKudosAllowed(false)) return SendKudosResult.NotAllowed;
            if (lastSentTimestamp.HasValue && Clock.Since(lastSentTimestamp.Value) < SendCooldown) return SendKudosResult.Cooldown;
            try
            {
                send(type);
            }
            catch (Exception)
            {
                return SendKudosResult.Error;
            }

            lastSentTimestamp = Clock.Now;
            return SendKudosResult.Success;
        }

        private void SetSender(Action<KudosType> sender)
        {
            send = sender;
            lastSentTimestamp = null;
            appStateProvider?.SetAreKudosAllowed(AreKudosAllowed());
            appStateProvider?.SetCanSendKudos(CanSendKudos);
            CanSendKudosChanged?.Invoke(CanSendKudos);
        }

        private static void OnKudosReceived(KudosReceivedMessage message)
            => IoC.Get<IEventAggregator>()?.PublishOnUIThread(message);

        private NetworkControllerWatch networkController;

        /// <summary>
        /// Starts kudos for the session of the given network controller; null ends them.
        /// </summary>
        public void SetNewSession(NetworkControllerWatch controller)
        {
            if (networkController?.MultiplayerClientDataManager != null)
                networkController.MultiplayerClientDataManager.KudosReceived -= OnKudosReceived;
            networkController = controller;
            if (controller?.MultiplayerClientDataManager != null)
                controller.MultiplayerClientDataManager.KudosReceived += OnKudosReceived;
            SetSender(controller == null ? null : controller.SendKudos);
        }
    }
}
