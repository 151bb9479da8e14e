using System;
using System.IO;

namespace Sydenor.Backend.Utils.IO
{
    /// <summary>
    /// Writes values little-endian into a memory buffer, as device packets expect. Over a given
    /// buffer the packet is capped at that buffer's length and GetBytes returns only what was written.
    /// </summary>
    public sealed class MemoryStreamWriter : IDisposable
    {
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;

        public MemoryStreamWriter() : this(new MemoryStream())
        {
        }

        public MemoryStreamWriter(byte[] buffer) : this(new MemoryStream(buffer))
        {
        }

        private MemoryStreamWriter(MemoryStream stream)
        {
            this.stream = stream;
            writer = new BinaryWriter(stream);
        }

        public void Write(byte value) => writer.Write(value);
        public void Write(sbyte value) => writer.Write(value);
        public void Write(short value) => writer.Write(value);
        public void Write(ushort value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(byte[] value) => writer.Write(value);

        public byte[] GetBytes()
        {
            writer.Flush();
            var bytes = stream.ToArray();
            return bytes.Length == stream.Position ? bytes : bytes.AsSpan(0, (int)stream.Position).ToArray();
        }

        public void Dispose() => writer.Dispose();
    }
}
