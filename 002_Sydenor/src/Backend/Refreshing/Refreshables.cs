/*
 * Holds the list of refreshable objects and refreshes them one after another. It decides which
 * failures remove an item from the list. A disposed object or a non-transient error removes the
 * item. A timeout, or an HTTP failure while the network is reported disconnected, keeps the item
 * for the next run.
 */
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.NetworkChecking;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sydenor.Backend.Refreshing
{
    public class Refreshables
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly INetworkCheckingManager networkCheckingManager;
        private readonly List<IRefreshable> refreshables = new List<IRefreshable>();

        public Refreshables(INetworkCheckingManager networkCheckingManager = null)
        {
            // Without an argument the network checker is taken from the IoC container.
            this.networkCheckingManager = networkCheckingManager ?? IoC.Get<INetworkCheckingManager>();
        }

        public void Register(IRefreshable obj)
        {
            this.refreshables.Add(obj);
        }

        public async Task Run()
        {
            // Count is read on every pass because items may be removed during the loop.
            for (int i = 0; i < this.refreshables.Count; i++)
            {
                try
                {
                    await this.refreshables[i].RefreshAsync();
                }
                catch (ObjectDisposedException ex)
                {
                    Log.Info(ex, "Refreshable disposed, disabling {Item}", this.refreshables[i]);
                    // Decrementing i makes up for the removal. If the item at index 2 is removed,
                    // the next item shifts to index 2, i becomes 1, and the loop increment returns
                    // it to 2.
                    this.refreshables.RemoveAt(i--);
                }
                catch (Exception ex)
                {
                    // Transient errors leave the item in place, so it is retried on the next timer
                    // tick.
                    if (IsTransient(ex))
                    {
                        Log.Debug(ex, "Items: {Item} throw exception, but it can be still refreshed", this.refreshables[i]);
                        //retry - leave it in the chain
                        continue;
                    }

                    Log.Error(ex, "Refresh error, disabling {Item}", this.refreshables[i]);
                    // Any other error removes the item, and it is not refreshed again.
                    this.refreshables.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Timeouts always count as transient. HTTP request failures count only when the network
        /// checker reports no connection, and any other exception is not transient.
        /// </summary>
        private bool IsTransient(Exception ex)
        {
            switch (ex)
            {
                case TimeoutException _:
                    return true;
                case HttpRequestException _ when !this.networkCheckingManager.CurrentStatus.IsNetworkConnected:
                    return true;
            }

            return false;
        }

        public int ItemsCount => this.refreshables.Count;
    }
}
