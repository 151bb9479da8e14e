// Stand-in for the maker's BFF client library (options, executor, logger): own code written from the app's calls.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ArApp.Bff.Client
{
    public class BffClientOptions
    {
        public string BffUrlHost { get; set; }
        public bool SendFirebaseUidViaHeader { get; set; }
        public BffClientLogger Logger { get; set; }
        public Func<Stream, Type, object> DeserializationFunc { get; set; }
        public Func<object, string> SerializationFunc { get; set; }
    }

    /// <summary>Sends one BFF request; the app's request manager implements it (queues, auth headers).</summary>
    public interface IBffOperationExecutor
    {
        Task<HttpResponseMessage> ExecuteBffOperationAsync(HttpRequestMessage request, CancellationToken ct);
    }

    /// <summary>Receives the client's log lines; the default writes them to System.Diagnostics.Trace.</summary>
    public class BffClientLogger
    {
        public virtual void Info(string message) => System.Diagnostics.Trace.WriteLine("[BFF] " + message);

        public virtual void Error(string message, Exception exception) =>
            System.Diagnostics.Trace.WriteLine($"[BFF] {message}: {exception?.GetType().Name} {exception?.Message}");
    }

    /// <summary>A BFF result together with the metadata of its HTTP response.</summary>
    public class BffResponse<T>
    {
        public T Data { get; set; }
        public BffResponseMetadata ResponseMetadata { get; set; }
    }

    public class BffResponseMetadata
    {
        public string ETag { get; set; }
        public long? ContentLength { get; set; }
        public DateTimeOffset? LastModified { get; set; }
    }
}

namespace ArApp.Bff.Client.Model.Exceptions
{
    /// <summary>A BFF call failed; InnerException holds the cause (transport, cancellation, parsing).</summary>
    public class BffException : Exception
    {
        public BffException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>The BFF answered with a non-success status.</summary>
    public class BffApiException : BffException
    {
        public System.Net.HttpStatusCode StatusCode { get; }
        public string ResponseContent { get; }

        public BffApiException(string message, System.Net.HttpStatusCode statusCode, string responseContent)
            : base(message)
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
        }
    }

    /// <summary>The BFF answered with a non-success status and an error body.</summary>
    public class BffApiErrorException : BffApiException
    {
        public BffApiError Error { get; }

        public BffApiErrorException(string message, System.Net.HttpStatusCode statusCode, string responseContent, BffApiError error)
            : base(message, statusCode, responseContent)
        {
            Error = error;
        }
    }

    public class BffApiError
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string TraceId { get; set; }

        public override string ToString() => $"Code: {Code}, Message: {Message}, TraceId: {TraceId}";
    }
}
