// Stand-in for SelveRel.Lrp's MemoryBuffer (assembly Lrp.Core): the byte buffer that carries a
// call's arguments to the native side and its results back.
using System;
using System.IO;
using System.Text;

namespace SelveRel.Lrp
{
    /// <summary>
    /// Values are appended at the end and read from a separate read position, in the order they
    /// were written. A call writes its arguments, the native side reads them and appends its
    /// results, and the caller then reads those results where the native side stopped reading.
    /// </summary>
    public sealed class MemoryBuffer : IDisposable
    {
        private MemoryStream _stream = new MemoryStream();
        private int _readPosition;

        public void WriteInt32(int value)
        {
            Append(BitConverter.GetBytes(value));
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(Take(sizeof(int)), 0);
        }

        public void WriteDouble(double value)
        {
            Append(BitConverter.GetBytes(value));
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(Take(sizeof(double)), 0);
        }

        public void WriteLocalPointer(LPtr value)
        {
            Append(BitConverter.GetBytes(value.Value.ToInt64()));
        }

        public LPtr ReadLocalPointer()
        {
            return new LPtr(new IntPtr(BitConverter.ToInt64(Take(sizeof(long)), 0)));
        }

        /// <summary>
        /// An ASCII string: its byte count, then the bytes. Null is written as the count -1.
        /// </summary>
        public void WriteAString(string value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            WriteInt32(bytes.Length);
            Append(bytes);
        }

        public string ReadAString()
        {
            int length = ReadInt32();
            if (length < 0)
                return null;
            return Encoding.ASCII.GetString(Take(length));
        }

        /// <summary>
        /// The element count that precedes an array, written with WriteInt32.
        /// </summary>
        public int ReadCount()
        {
            int count = ReadInt32();
            if (count < 0)
                throw new InvalidDataException("Negative array length in buffer");
            return count;
        }

        public void Dispose()
        {
            _stream = null;
        }

        private void Append(byte[] bytes)
        {
            Stream().Write(bytes, 0, bytes.Length);
        }

        private byte[] Take(int count)
        {
            MemoryStream stream = Stream();
            if (_readPosition + count > stream.Length)
                throw new EndOfStreamException("Read past the end of the buffer");

            byte[] result = new byte[count];
            Buffer.BlockCopy(stream.GetBuffer(), _readPosition, result, 0, count);
            _readPosition += count;
            return result;
        }

        private MemoryStream Stream()
        {
            if (_stream == null)
                throw new ObjectDisposedException("MemoryBuffer");
            return _stream;
        }
    }
}
