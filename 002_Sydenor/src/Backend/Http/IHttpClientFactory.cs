/*
 * Creates HttpClient instances, optionally with an extra handler; HttpRequestManager uses
 * CreateWithUA.
 */
using System;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    public interface IHttpClientFactory : IDisposable
    {
        HttpClient Create(DelegatingHandler extraHandler = null);

        HttpClient CreateWithUA(DelegatingHandler extraHandler = null);
    }
}
