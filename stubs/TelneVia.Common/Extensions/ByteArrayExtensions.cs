// Stand-in for TelneVia.Common's byte array extensions.
using System;
using System.Buffers.Binary;

namespace TelneVia.Common.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Reads the little-endian 32-bit word at startIndex.
        /// </summary>
        public static uint ToUInt32(this byte[] data, int startIndex)
        {
            return BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(startIndex));
        }
    }
}
