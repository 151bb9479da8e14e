using System;

namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// One data page as received, byte 0 being the page number.
    /// </summary>
    public abstract class BasePageValue
    {
        public byte[] RawData { get; }

        protected BasePageValue(byte[] data)
        {
            RawData = data ?? throw new ArgumentNullException(nameof(data));
        }
    }

    /// <summary>
    /// An ANT+ data page: always 8 bytes.
    /// </summary>
    public abstract class BaseAntPlusPageValue : BasePageValue
    {
        public const int PageLength = 8;

        public byte PageNumber => RawData[0];

        protected BaseAntPlusPageValue(byte[] data) : base(data)
        {
            if (data.Length != PageLength)
            {
                throw new ArgumentException($"An ANT+ page has {PageLength} bytes, got {data.Length}.", nameof(data));
            }
        }
    }
}
