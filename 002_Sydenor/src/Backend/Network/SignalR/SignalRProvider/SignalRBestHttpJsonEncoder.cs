using System;
using System.IO;
using System.Text;
using BestHTTP.PlatformSupport.Memory;
using BestHTTP.SignalRCore;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    /// <summary>
    /// Default encoder for the SignalRBestHttp requests/responses
    /// </summary>
    public sealed class SignalRBestHttpJsonEncoder : IEncoder
    {
        public object ConvertTo(Type toType, object obj)
        {
            // Converts by a JSON round trip, so the target type must be serializable from the
            // source's JSON form.
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), toType);
        }

        public T DecodeAs<T>(BufferSegment buffer)
        {
            using (var sr = new StreamReader(new MemoryStream(buffer.Data, buffer.Offset, buffer.Count)))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                return new JsonSerializer().Deserialize<T>(jsonTextReader);
            }
        }

        public BufferSegment Encode<T>(T value)
        {
            // We need to serialize the value to a valid json string
            // plus we need to terminate the json string with the terminator char(30).
            var json = JsonConvert.SerializeObject(value);
            var length = Encoding.UTF8.GetByteCount(json);
            // One extra byte is reserved for the record separator that ends each message.
            var buffer = BufferPool.Get(length + 0x01, true);
            // Writes exactly length bytes, so the separator lands right after the JSON.
            Encoding.UTF8.GetBytes(json, 0, json.Length, buffer, 0);
            buffer[length] = 30;

            // The segment covers JSON plus separator, not the whole pooled buffer, which may be
            // larger.
            return new BufferSegment(buffer, 0, length + 1);
        }
    }
}
