// Stand-in for BestHTTP's request, protocol and buffer types that the SignalR client code names.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public class HTTPRequest
    {
        public HTTPRequest(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; set; }

        /// <summary>
        /// CurrentUri is always Uri in this stub, while BestHTTP gives the redirect target once the
        /// request has been redirected.
        /// </summary>
        public Uri CurrentUri => Uri;

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void SetHeader(string name, string value) => Headers[name] = value;
    }
}

namespace BestHTTP.Connections
{
    public enum SupportedProtocols
    {
        Unknown,
        HTTP,
        WebSocket,
        ServerSentEvents
    }

    public static class HTTPProtocolFactory
    {
        public static SupportedProtocols GetProtocolFromUri(Uri uri)
        {
            if (uri == null || uri.Scheme == null) return SupportedProtocols.Unknown;
            switch (uri.Scheme.ToLowerInvariant())
            {
                case "ws":
                case "wss":
                    return SupportedProtocols.WebSocket;
                default:
                    return SupportedProtocols.HTTP;
            }
        }
    }
}

namespace BestHTTP.PlatformSupport.Memory
{
    public readonly struct BufferSegment
    {
        public BufferSegment(byte[] data, int offset, int count)
        {
            Data = data;
            Offset = offset;
            Count = count;
        }

        public byte[] Data { get; }
        public int Offset { get; }
        public int Count { get; }
    }

    public static class BufferPool
    {
        // Rounds the size up to a power of two when the caller accepts a larger buffer.
        public static byte[] Get(long size, bool canBeLarger)
        {
            if (!canBeLarger || size <= 0) return new byte[size];
            long length = 1;
            while (length < size) length <<= 1;
            return new byte[length];
        }

        /// <summary>
        /// Release keeps nothing in this stub, whereas BestHTTP's pool takes the buffer back for
        /// later Get calls.
        /// </summary>
        public static void Release(byte[] buffer)
        {
        }
    }
}
