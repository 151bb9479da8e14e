/*
 * Declares access to the coin balance; each charge call returns the resulting balance paired with
 * an exception in one tuple.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Coins
{
    public interface ICoinsManager
    {
        int GetBalance();
        Task<int> RefreshBalanceAsync(CancellationToken ct = default);
        Task<(int Balance, Exception Exception)> ChargePartAsync(string id);
        Task<(int Balance, Exception Exception)> ChargePresetAsync(string id);
    }
}
