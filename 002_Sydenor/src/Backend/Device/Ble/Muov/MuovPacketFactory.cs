/*
 * Builds outgoing MUOV protobuf packets. Each method sets one request field on a new top-level
 * Message and serializes it with ToByteArray. Requests without arguments (bike data, control
 * permission, info) carry an empty sub-message, and that message's presence alone tells the
 * receiver which request is meant. Set requests wrap each key and value in a KeyValuePair message,
 * with the value bytes copied into a ByteString.
 */
using System.Collections.Generic;
using NLog;
using Google.Protobuf;

namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Provides methods for creation of packets for Muov
    /// </summary>
    public static class MuovPacketFactory
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        
        private static bool Debug => Log.IsDebugEnabled;

        public static byte[] CreateBikeDataRequest()
        {
            // An empty but non-null sub-message is still written as its field tag with zero
            // length, which is what identifies the request on the wire.
            var msg = new Message
            {
                BikeDataRequest = new BikeDataRequest()
            };
            return msg.ToByteArray();
        }

        public static byte[] CreateBikeModeRequest(BikeModeEnum mode)
        {
            var msg = new Message
            {
                BikeModeRequest = new BikeModeRequest
                {
                    Mode = mode
                }
            };
            return msg.ToByteArray();
        }

        public static byte[] CreateControlPermissionRequest()
        {
            var msg = new Message
            {
                ControlPermissionRequest = new ControlPermissionRequest()
            };
            return msg.ToByteArray();
        }

        public static byte[] CreateInfoRequest()
        {
            var msg = new Message
            {
                InfoRequest = new InfoRequest()
            };
            return msg.ToByteArray();
        }

        /// <summary>
        /// The key is sent as given, with no check against known keys.
        /// </summary>
        public static byte[] CreateGetRequest(uint key)
        {
            var msg = new Message
            {
                GetRequest = new GetRequest
                {
                    Key = key
                }
            };
            return msg.ToByteArray();
        }
        /// <summary>
        /// ByteString.CopyFrom copies the array at this point, so changing the value array
        /// afterwards does not alter the returned bytes.
        /// </summary>
        public static byte[] CreateSetRequest(uint key, byte[] value)
        {
            var msg = new Message
            {
                SetRequest = new SetRequest
                {
                    Data = new KeyValuePair
                    {
                        Key = key,
                        Value = ByteString.CopyFrom(value)
                    }
                }
            };
            
            return msg.ToByteArray();
        }
        /// <summary>
        /// The enum is cast to its numeric value, so the wire key equals the MuovOdinKey's
        /// underlying number.
        /// </summary>
        public static byte[] CreateSetRequest(MuovOdinKey key, byte[] value)
        {
            return CreateSetRequest((uint)key, value);
        }
        
        /// <summary>
        /// This method serializes a collection of key-value pairs
        /// </summary>
        /// <param name="keyValues"> A dictionary of key-value pairs, where keys are represented by MuovOdinKey and values are byte arrays. </param>
        /// <returns> A byte array representing the serialized Message object. </returns>
        public static byte[] CreateSetRequestCollection(Dictionary<MuovOdinKey, byte[]> keyValues)
        {
            // Every pair goes into one SetRequestCollection message, in the dictionary's
            // enumeration order. An empty dictionary yields a collection with no entries.
            var msg = new Message
            {
                SetRequestCollection = new SetRequestCollection()
            };
            foreach (var keyValue in keyValues)
            {
                msg.SetRequestCollection.Data.Add(new KeyValuePair
                {
                    Key = (uint)keyValue.Key,
                    Value = ByteString.CopyFrom(keyValue.Value)
                });
            }
            
            return msg.ToByteArray();
        }
    }
}
