/*
 * Connects a CoinsView on the same object to the coins backend. Start shows the balance from
 * ICoinsManager, and each CoinsUpdatedMessage then pushes the new amount. Every update also
 * publishes CoinsViewRefreshedMessage.
 */
using Caliburn.Micro;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.StatusBar
{
    public class CoinsViewController : ViewController, IHandle<CoinsUpdatedMessage>
    {
        private CoinsView view;
        private ICoinsManager coinsManager;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<CoinsView>();
            coinsManager = IoC.Get<ICoinsManager>();
        }

        protected override void Start()
        {
            base.Start();

            SetBalance(coinsManager.GetBalance());
        }

        void IHandle<CoinsUpdatedMessage>.Handle(CoinsUpdatedMessage message)
        {
            // A message can arrive after the component has been destroyed, and in that case the
            // view is left alone.
            if (IsDestroyed)
                return;

            SetBalance(message.NewAmount);
        }

        private void SetBalance(int amount)
        {
            view.SetBalance(amount);
            messenger.PublishOnCurrentThread(new CoinsViewRefreshedMessage());
        }
    }
}
