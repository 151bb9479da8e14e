/*
 * Exposes the current network status, raises StatusChanged when it changes, and inherits
 * RefreshAsync from IRefreshable.
 */
using System;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.NetworkChecking
{
    public interface INetworkCheckingManager : IRefreshable
    {
        event Action<NetworkCheckingStatus> StatusChanged;
        NetworkCheckingStatus CurrentStatus { get; }
    }
}
