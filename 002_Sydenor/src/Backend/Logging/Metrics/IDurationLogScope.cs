/*
 * Disposable log scopes named for durations that take generic payload parameters; one subtype adds
 * named intervals, another records an HTTP request's finished queue name, response or exception.
 */
using System;
using System.Net.Http;

namespace Sydenor.Backend.Logging.Metrics
{
    public interface IDurationLogScope : IDisposable
    {
        void AddPayloadParam<T>(string name, T value);
    }
    
    public interface IIntervalDurationLogScope : IDurationLogScope
    {
        void AddInterval(string name);
    }

    public interface IHttpDurationLogScope : IDurationLogScope
    {
        void WithRequestQueueFinished(string queueName);
        void WithResponse(HttpResponseMessage responseMessage);
        void WithException(Exception ex);
    }
}
