// Stand-in for the HashLib plug-in's XXHash: not its code. The hashing is handed on to
// System.IO.Hashing's XxHash32.
using System;
using System.IO.Hashing;
using System.Runtime.InteropServices;

namespace HashLib
{
    /// <summary>
    /// 32-bit xxHash with a fixed seed. The same seed and data always give the same hash; the ints
    /// are hashed as their little-endian bytes.
    /// </summary>
    public class XXHash
    {
        readonly int _seed;

        public XXHash(int seed)
        {
            _seed = seed;
        }

        public uint GetHash(int[] data)
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<int>(data));
            if (!BitConverter.IsLittleEndian)
            {
                var copy = bytes.ToArray();
                for (int i = 0; i < copy.Length; i += 4)
                    Array.Reverse(copy, i, 4);
                bytes = copy;
            }
            return XxHash32.HashToUInt32(bytes, _seed);
        }
    }
}
