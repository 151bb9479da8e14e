/*
 * Implements ISignalRProvider on top of a BestHTTP HubConnection. Each ConnectAsync drops any
 * existing connection and builds a fresh one, so the field holds at most one connection and
 * handlers registered through On belong to that connection only. BestHTTP connection events are
 * forwarded to the provider's three events, and every forwarded event also raises
 * OnConnectionStateChange. When a connection is closed or fails, its event handlers are removed
 * and the field is set back to null, which State reports as Initial.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SignalRCore;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    public class SignalRBestHttp : ISignalRProvider
    {
        /// <summary>
        /// Null before the first connect and after every completed close or failure. On and
        /// SendAsync use it without a null check, so they need a connected instance.
        /// </summary>
        private HubConnection signalRConnection;

        public event Action OnConnectionStateChange;
        public event Action<string> OnError;
        public event Action OnReconnected;

        private Uri Uri { get; }

        /// <summary>
        /// BestHTTP states map one to one; a null connection or an unlisted state reads as Initial.
        /// </summary>
        public SignalRStateType State
        {
            get
            {
                return signalRConnection == null 
                    ? SignalRStateType.Initial 
                    : signalRConnection.State switch
                    {
                        ConnectionStates.Authenticating => SignalRStateType.Authenticating,
                        ConnectionStates.Closed => SignalRStateType.Closed,
                        ConnectionStates.Connected => SignalRStateType.Connected,
                        ConnectionStates.Initial => SignalRStateType.Initial,
                        ConnectionStates.Negotiating => SignalRStateType.Negotiating,
                        ConnectionStates.Reconnecting => SignalRStateType.Reconnecting,
                        ConnectionStates.Redirected => SignalRStateType.Redirected,
                        ConnectionStates.CloseInitiated => SignalRStateType.CloseInitiated,
                        _ =>  SignalRStateType.Initial
                    };
            }
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public IRetryPolicy ReconnectPolicy { get; set; }

        /// <summary>
        /// Uri and authentication provider are required. Without a retry policy,
        /// SignalRDefaultRetryPolicy is used for BestHTTP's automatic reconnects.
        /// </summary>
        public SignalRBestHttp(Uri uri, IAuthenticationProvider authenticationProvider, IRetryPolicy reconnectPolicy = null)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            AuthenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            ReconnectPolicy = reconnectPolicy ?? new SignalRDefaultRetryPolicy();
        }

        /// <inheritdoc />
        public async Task ConnectAsync()
        {
            try
            {
                // An existing connection is closed first so that its events stop reaching
                // listeners before the new one is created.
                if (signalRConnection != null)
                {
                    await DisconnectAsync();
                }

                InitConnection();
                await signalRConnection.ConnectAsync();
            }
            catch
            {
                // On any failure the half-built connection is discarded and the exception goes to
                // the caller, where BaseSignalRHub logs it and arms a retry.
                CleanSignalRConnection();
                throw;
            }
        }

        /// <inheritdoc />
        public async Task DisconnectAsync()
        {
            if (signalRConnection == null)
            {
                return;
            }

            // A close already in progress is left to finish; the connection is not cleaned here,
            // so it stays in the field until a later close or connect replaces it.
            if (signalRConnection.State == ConnectionStates.CloseInitiated)
            {
                return;
            }

            try
            {
                // The connection is discarded whether closing succeeds or throws, and the
                // exception is still passed on.
                await signalRConnection.CloseAsync();
                CleanSignalRConnection();
            }
            catch
            {
                CleanSignalRConnection();
                throw;
            }
        }

        /// <inheritdoc />
        public void On(string methodName, Action callback)
        {
            // Handlers attach to the current connection only, so they must be registered after
            // ConnectAsync and again after every later connect.
            signalRConnection.On(methodName, callback);
        }

        /// <inheritdoc />
        public void On<T1>(string methodName, Action<T1> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        /// <inheritdoc />
        public void On<T1, T2>(string methodName, Action<T1, T2> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        /// <inheritdoc />
        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        /// <inheritdoc />
        public async Task<object> SendAsync(string target, params object[] args)
        {
            // Both SendAsync overloads forward to the current connection and return its result.
            return await signalRConnection.SendAsync(target, args);
        }

        /// <inheritdoc />
        public async Task<object> SendAsync(string target, CancellationToken cancellationToken = default(CancellationToken), params object[] args)
        {
            return await signalRConnection.SendAsync(target, cancellationToken, args);
        }

        /// <summary>
        /// Builds the connection with the JSON protocol using SignalRBestHttpJsonEncoder and the
        /// provider's auth and retry settings, then hooks the five connection events.
        /// </summary>
        private void InitConnection()
        {
            var protocol = new JsonProtocol(new SignalRBestHttpJsonEncoder());
            signalRConnection = new HubConnection(Uri, protocol)
            {
                AuthenticationProvider = AuthenticationProvider,
                ReconnectPolicy = ReconnectPolicy
            };

            signalRConnection.OnConnected += SignalRConnectionOnConnected;
            signalRConnection.OnError += SignalRConnectionOnError;
            signalRConnection.OnClosed += SignalRConnectionOnClosed;
            signalRConnection.OnReconnecting += SignalRConnectionOnReconnecting;
            signalRConnection.OnReconnected += SignalRConnectionOnReconnected;
        }

        private void SignalRConnectionOnClosed(HubConnection connection)
        {
            OnConnectionStateChange?.Invoke();
        }

        private void SignalRConnectionOnConnected(HubConnection connection)
        {
            OnConnectionStateChange?.Invoke();
        }

        /// <summary>
        /// Errors raise OnError and then OnConnectionStateChange; BaseSignalRHub uses the first to
        /// arm a retry and the second to publish the state.
        /// </summary>
        private void SignalRConnectionOnError(HubConnection connection, string error)
        {
            OnError?.Invoke(error);
            OnConnectionStateChange?.Invoke();
        }

        private void SignalRConnectionOnReconnecting(HubConnection connection, string reason)
        {
            OnConnectionStateChange?.Invoke();
        }

        /// <summary>
        /// Automatic reconnects by BestHTTP keep the same connection object, so handlers registered
        /// through On stay attached.
        /// </summary>
        private void SignalRConnectionOnReconnected(HubConnection connection)
        {
            OnReconnected?.Invoke();
            OnConnectionStateChange?.Invoke();
        }

        /// <summary>
        /// Unhooks every handler added in InitConnection, so events from a discarded connection no
        /// longer reach the provider's listeners, then drops the reference.
        /// </summary>
        private void CleanSignalRConnection()
        {
            signalRConnection.OnConnected -= SignalRConnectionOnConnected;
            signalRConnection.OnError -= SignalRConnectionOnError;
            signalRConnection.OnClosed -= SignalRConnectionOnClosed;
            signalRConnection.OnReconnecting -= SignalRConnectionOnReconnecting;
            signalRConnection.OnReconnected -= SignalRConnectionOnReconnected;
            signalRConnection = null;
        }
    }
}
