/*
 * Holds the wallet balance in memory, loading it from the wallet client the first time it is read
 * and updating it from each charge reply. Both the background load and the charges go through
 * SetBalance, which publishes CoinsUpdatedMessage on the UI thread only when the value changes.
 * Charges return the balance together with any exception instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Coins
{
    /// <summary>
    /// Keeps the wallet balance read from the BFF and charges parts and presets; every change of the
    /// balance is published as CoinsUpdatedMessage.
    /// </summary>
    public class CoinsManager : ICoinsManager
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly IBffWalletClient walletClient;
        private int balance;
        /// <summary>
        /// Set before the first load finishes, so GetBalance starts only one background load.
        /// </summary>
        private bool loaded;

        public CoinsManager(IBffWalletClient walletClient)
        {
            this.walletClient = walletClient;
        }

        public int GetBalance()
        {
            // The first read starts loading from the server; the message tells the callers the real value.
            if (!loaded)
            {
                loaded = true;
                // Not awaited, so until it completes callers get 0, the starting balance.
                _ = RefreshBalanceAsync();
            }

            return balance;
        }

        public async Task<int> RefreshBalanceAsync(CancellationToken ct = default)
        {
            try
            {
                var result = await walletClient.GetBalanceAsync(ct);
                // A null reply sets the balance to 0.
                SetBalance(result?.Amount ?? 0);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Wallet balance could not be loaded");
            }

            return balance;
        }

        public Task<(int Balance, Exception Exception)> ChargePartAsync(string id) => ChargeAsync(id, "part");

        public Task<(int Balance, Exception Exception)> ChargePresetAsync(string id) => ChargeAsync(id, "preset");

        private async Task<(int Balance, Exception Exception)> ChargeAsync(string id, string resourceType)
        {
            try
            {
                var result = await walletClient.ChargeAsync(id, resourceType);
                // A null reply keeps the current balance.
                SetBalance(result?.Amount ?? balance);
                return (balance, null);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Charge of {Type} {Id} failed", resourceType, id);
                return (balance, e);
            }
        }

        private void SetBalance(int newBalance)
        {
            loaded = true;
            // An unchanged value publishes nothing, for example a charge reply that repeats the
            // current amount.
            if (balance == newBalance)
            {
                return;
            }

            balance = newBalance;
            IoC.Get<IEventAggregator>()?.PublishOnUIThread(new CoinsUpdatedMessage(newBalance));
        }
    }
}
