using Sydenor.Backend.Network;

namespace Sydenor.Backend.Kudos
{
    public partial class KudosManager
    {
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
