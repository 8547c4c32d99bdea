// Stand-in for SlimDX.DataStream (SlimDX is not served by any registry): a fixed-size byte buffer whose
// Position advances by the size of each value written; writing past its capacity throws, as SlimDX does.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
    public class DataStream : IDisposable
    {
        private readonly byte[] buffer;

        public DataStream(long sizeInBytes, bool canRead, bool canWrite)
        {
            buffer = new byte[sizeInBytes];
        }

        public long Position { get; set; }

        public void Write<T>(T value) where T : struct
        {
            WriteRange(new T[] { value });
        }

        public void WriteRange<T>(T[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T)) * data.Length;
            if (Position + size > buffer.Length)
            {
                throw new EndOfStreamException();
            }
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), buffer, (int)Position, size);
            }
            finally
            {
                handle.Free();
            }
            Position += size;
        }

        public void Dispose()
        {
        }
    }
}
