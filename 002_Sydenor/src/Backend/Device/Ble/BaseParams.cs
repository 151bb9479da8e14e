using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Parameters as they go to or come from a device. The bytes are made on first use, once the
    /// subclass has set its values; two parameters are equal when they are of one type and their
    /// bytes are equal.
    /// </summary>
    public abstract class BaseParams : IEquatable<BaseParams>
    {
        private byte[] byteData;

        protected BaseParams()
        {
        }

        /// <summary>
        /// Parameters read from a device, which must send exactly the expected length.
        /// </summary>
        protected BaseParams(byte[] data, int expectedLength)
        {
            if (data == null || data.Length != expectedLength)
            {
                throw new ArgumentException($"Expected {expectedLength} bytes for {GetType().Name}, got {data?.Length.ToString() ?? "null"}.", nameof(data));
            }

            byteData = data;
        }

        public byte[] ByteData => byteData ??= GenerateBytes();

        protected abstract byte[] GenerateBytes();

        public virtual bool Equals(BaseParams other) =>
            other != null && other.GetType() == GetType() && ByteData.SequenceEqual(other.ByteData);

        public override bool Equals(object obj) => Equals(obj as BaseParams);

        public override int GetHashCode() => ByteData.Aggregate(17, (hash, b) => hash * 31 + b);
    }
}
