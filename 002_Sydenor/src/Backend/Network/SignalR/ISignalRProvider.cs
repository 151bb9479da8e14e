/*
 * Contract for a SignalR connection. It covers a state enum, connect and disconnect, sends with
 * optional cancellation, handler registration for up to three typed arguments, and events for
 * state change, errors and reconnects. AuthenticationProvider and ReconnectPolicy are BestHTTP
 * SignalRCore types.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Network.SignalR
{
    public enum SignalRStateType
    {
        Initial,
        Authenticating,
        Negotiating,
        Redirected,
        Reconnecting,
        Connected,
        CloseInitiated,
        Closed,
    }

    public interface ISignalRProvider
    {
		event Action OnConnectionStateChange;
		event Action<string> OnError;
		event Action OnReconnected;

        Task ConnectAsync();
        Task DisconnectAsync();
        Task<object> SendAsync(string target, params object[] args);
        /// <summary>
        /// Both overloads end in params object[]. SendAsync(target, token) picks this one because a
        /// CancellationToken matches exactly, while SendAsync(target, 5) goes to the other
        /// overload.
        /// </summary>
        Task<object> SendAsync(string target, CancellationToken cancellationToken = default, params object[] args);

		SignalRStateType State { get; }
		BestHTTP.SignalRCore.IAuthenticationProvider AuthenticationProvider { get; }
		BestHTTP.SignalRCore.IRetryPolicy ReconnectPolicy { get; set; }

		void On(string methodName, Action callback);
        void On<T1>(string methodName, Action<T1> callback);
        void On<T1, T2>(string methodName, Action<T1, T2> callback);
        void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback);
    }
}
