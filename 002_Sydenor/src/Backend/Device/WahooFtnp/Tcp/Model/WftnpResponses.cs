/*
 * Carries the trainer client's answers through get-only properties: the characteristic list of a
 * service with each characteristic's type, the bytes read from one characteristic, and the bytes
 * of a pushed notification as event arguments. The BLE wrapper uses only the IDs from the first.
 * From the other two it uses the data, with the notification's ID selecting the subscription.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.WahooFtnp.Tcp.Model
{
    /// <summary>
    /// The characteristics of one service, each a UUID with its property flags.
    /// </summary>
    public class ServiceCharacteristicsResponse
    {
        public Guid ServiceId { get; }
        public IReadOnlyDictionary<Guid, CharacteristicType> Characteristics { get; }

        public ServiceCharacteristicsResponse(Guid serviceId, IReadOnlyDictionary<Guid, CharacteristicType> characteristics)
        {
            ServiceId = serviceId;
            Characteristics = characteristics;
        }
    }

    public class WftnpReadCharacteristicResponse
    {
        public Guid CharacteristicId { get; }
        public byte[] Data { get; }

        public WftnpReadCharacteristicResponse(Guid characteristicId, byte[] data)
        {
            CharacteristicId = characteristicId;
            Data = data;
        }
    }

    public class WftnpCharacteristicNotificationEventArgs : EventArgs
    {
        public Guid CharacteristicId { get; }
        public byte[] Data { get; }

        public WftnpCharacteristicNotificationEventArgs(Guid characteristicId, byte[] data)
        {
            CharacteristicId = characteristicId;
            Data = data;
        }
    }
}
