// Stand-in for BestHTTP's SignalR Core client (HubConnection and its protocol, auth and retry hooks); the served Microsoft.AspNetCore.SignalR.Client does the transport work.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.PlatformSupport.Memory;
using Microsoft.AspNetCore.SignalR.Client;
using Ms = Microsoft.AspNetCore.SignalR.Client;

namespace BestHTTP.SignalRCore
{
    public enum ConnectionStates
    {
        Initial,
        Authenticating,
        Negotiating,
        Redirected,
        Reconnecting,
        Connected,
        CloseInitiated,
        Closed
    }

    public delegate void OnAuthenticationSuccededDelegate(IAuthenticationProvider provider);

    public delegate void OnAuthenticationFailedDelegate(IAuthenticationProvider provider, string reason);

    public interface IAuthenticationProvider
    {
        bool IsPreAuthRequired { get; }
        event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;
        event OnAuthenticationFailedDelegate OnAuthenticationFailed;
        void StartAuthentication();
        void PrepareRequest(HTTPRequest request);
        Uri PrepareUri(Uri uri);
        void Cancel();
    }

    public struct RetryContext
    {
        public uint PreviousRetryCount;
        public TimeSpan ElapsedTime;
        public string RetryReason;
    }

    public interface IRetryPolicy
    {
        TimeSpan? GetNextRetryDelay(RetryContext context);
    }

    public interface IEncoder
    {
        BufferSegment Encode<T>(T value);
        T DecodeAs<T>(BufferSegment buffer);
        object ConvertTo(Type toType, object obj);
    }

    public interface IProtocol
    {
        IEncoder Encoder { get; }
    }

    public sealed class JsonProtocol : IProtocol
    {
        public JsonProtocol(IEncoder encoder)
        {
            Encoder = encoder ?? throw new ArgumentNullException(nameof(encoder));
        }

        public IEncoder Encoder { get; }
    }

    public class HubConnection
    {
        private readonly IProtocol protocol;
        private Ms.HubConnection connection;

        public HubConnection(Uri hubUri, IProtocol protocol)
        {
            Uri = hubUri;
            this.protocol = protocol;
        }

        public Uri Uri { get; }
        public ConnectionStates State { get; private set; } = ConnectionStates.Initial;
        public IAuthenticationProvider AuthenticationProvider { get; set; }
        public IRetryPolicy ReconnectPolicy { get; set; }

        public event Action<HubConnection> OnConnected;
        public event Action<HubConnection, string> OnError;
        public event Action<HubConnection> OnClosed;
        public event Action<HubConnection, string> OnReconnecting;
        public event Action<HubConnection> OnReconnected;

        public async Task<HubConnection> ConnectAsync()
        {
            try
            {
                if (AuthenticationProvider != null && AuthenticationProvider.IsPreAuthRequired)
                {
                    State = ConnectionStates.Authenticating;
                    await Authenticate();
                }
                State = ConnectionStates.Negotiating;
                if (connection != null) await connection.DisposeAsync();
                connection = Build();
                await connection.StartAsync();
                State = ConnectionStates.Connected;
                OnConnected?.Invoke(this);
                return this;
            }
            catch (Exception e)
            {
                State = ConnectionStates.Closed;
                OnError?.Invoke(this, e.Message);
                throw;
            }
        }

        public async Task<HubConnection> CloseAsync()
        {
            State = ConnectionStates.CloseInitiated;
            if (connection != null) await connection.StopAsync();
            else State = ConnectionStates.Closed;
            return this;
        }

        public void On(string methodName, Action callback) =>
            Register(c => c.On(methodName, Type.EmptyTypes, (args, state) => { callback(); return Task.CompletedTask; }, null));

        public void On<T1>(string methodName, Action<T1> callback) =>
            Register(c => c.On(methodName, new[] { typeof(JsonElement) }, (args, state) =>
            {
                callback(Decode<T1>(args[0]));
                return Task.CompletedTask;
            }, null));

        public void On<T1, T2>(string methodName, Action<T1, T2> callback) =>
            Register(c => c.On(methodName, new[] { typeof(JsonElement), typeof(JsonElement) }, (args, state) =>
            {
                callback(Decode<T1>(args[0]), Decode<T2>(args[1]));
                return Task.CompletedTask;
            }, null));

        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback) =>
            Register(c => c.On(methodName, new[] { typeof(JsonElement), typeof(JsonElement), typeof(JsonElement) }, (args, state) =>
            {
                callback(Decode<T1>(args[0]), Decode<T2>(args[1]), Decode<T3>(args[2]));
                return Task.CompletedTask;
            }, null));

        public Task<object> SendAsync(string target, params object[] args) => SendAsync(target, CancellationToken.None, args);

        public async Task<object> SendAsync(string target, CancellationToken cancellationToken, params object[] args)
        {
            if (connection == null) throw new InvalidOperationException("The hub connection is not started.");
            await connection.SendCoreAsync(target, (args ?? Array.Empty<object>()).Select(Encode).ToArray(), cancellationToken);
            return null;
        }

        private Task Authenticate()
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnAuthenticationSuccededDelegate succeeded = p => done.TrySetResult(true);
            OnAuthenticationFailedDelegate failed = (p, reason) => done.TrySetException(new Exception(reason));
            AuthenticationProvider.OnAuthenticationSucceded += succeeded;
            AuthenticationProvider.OnAuthenticationFailed += failed;
            AuthenticationProvider.StartAuthentication();
            return done.Task.ContinueWith(t =>
            {
                AuthenticationProvider.OnAuthenticationSucceded -= succeeded;
                AuthenticationProvider.OnAuthenticationFailed -= failed;
                return t;
            }).Unwrap();
        }

        // The connection is built at each start, after the auth provider and retry policy are set; handlers registered through On are applied to it.
        private Ms.HubConnection Build()
        {
            var uri = AuthenticationProvider?.PrepareUri(Uri) ?? Uri;
            var builder = new HubConnectionBuilder().WithUrl(uri, options =>
            {
                options.HttpMessageHandlerFactory = inner => new PrepareRequestHandler(this, inner);
                options.WebSocketConfiguration = socket =>
                {
                    foreach (var header in Prepare(uri).Headers) socket.SetRequestHeader(header.Key, header.Value);
                };
            });
            if (ReconnectPolicy != null) builder.WithAutomaticReconnect(new RetryPolicyAdapter(ReconnectPolicy));
            var built = builder.Build();
            foreach (var register in registrations) register(built);
            built.Reconnecting += e =>
            {
                State = ConnectionStates.Reconnecting;
                OnReconnecting?.Invoke(this, e?.Message);
                return Task.CompletedTask;
            };
            built.Reconnected += id =>
            {
                State = ConnectionStates.Connected;
                OnReconnected?.Invoke(this);
                return Task.CompletedTask;
            };
            built.Closed += e =>
            {
                if (State == ConnectionStates.Negotiating) return Task.CompletedTask;
                State = ConnectionStates.Closed;
                if (e != null) OnError?.Invoke(this, e.Message);
                else OnClosed?.Invoke(this);
                return Task.CompletedTask;
            };
            return built;
        }

        private readonly System.Collections.Generic.List<Action<Ms.HubConnection>> registrations = new System.Collections.Generic.List<Action<Ms.HubConnection>>();

        private void Register(Action<Ms.HubConnection> register)
        {
            registrations.Add(register);
            if (connection != null) register(connection);
        }

        private HTTPRequest Prepare(Uri uri)
        {
            var request = new HTTPRequest(uri);
            AuthenticationProvider?.PrepareRequest(request);
            return request;
        }

        private T Decode<T>(object argument)
        {
            var bytes = argument is JsonElement element ? Encoding.UTF8.GetBytes(element.GetRawText()) : Encoding.UTF8.GetBytes("null");
            return protocol.Encoder.DecodeAs<T>(new BufferSegment(bytes, 0, bytes.Length));
        }

        // Arguments are written by the protocol's encoder; the record separator it may add is left out.
        private object Encode(object argument)
        {
            var segment = protocol.Encoder.Encode(argument);
            var count = segment.Count > 0 && segment.Data[segment.Offset + segment.Count - 1] == 30 ? segment.Count - 1 : segment.Count;
            using var document = JsonDocument.Parse(new ReadOnlyMemory<byte>(segment.Data, segment.Offset, count));
            return document.RootElement.Clone();
        }

        private sealed class PrepareRequestHandler : DelegatingHandler
        {
            private readonly HubConnection owner;

            public PrepareRequestHandler(HubConnection owner, HttpMessageHandler inner) : base(inner)
            {
                this.owner = owner;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var prepared = owner.Prepare(request.RequestUri);
                request.RequestUri = prepared.Uri;
                foreach (var header in prepared.Headers)
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                return base.SendAsync(request, cancellationToken);
            }
        }

        private sealed class RetryPolicyAdapter : Ms.IRetryPolicy
        {
            private readonly IRetryPolicy policy;

            public RetryPolicyAdapter(IRetryPolicy policy)
            {
                this.policy = policy;
            }

            public TimeSpan? NextRetryDelay(Ms.RetryContext retryContext) => policy.GetNextRetryDelay(new RetryContext
            {
                PreviousRetryCount = (uint)retryContext.PreviousRetryCount,
                ElapsedTime = retryContext.ElapsedTime,
                RetryReason = retryContext.RetryReason?.Message
            });
        }
    }
}
