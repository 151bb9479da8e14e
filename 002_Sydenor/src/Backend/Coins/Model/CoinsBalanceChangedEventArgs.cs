/*
 * Event data for a balance change, carrying only the new balance, fixed at construction.
 */
using System;

namespace Sydenor.Backend.Coins.Model
{
    public class CoinsBalanceChangedEventArgs : EventArgs
    {
        public int NewBalance { get; }

        public CoinsBalanceChangedEventArgs(int newBalance)
        {
            NewBalance = newBalance;
        }
    }
}
