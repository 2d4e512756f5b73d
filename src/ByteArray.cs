/*
 * Byte array helpers: Copy moves count bytes between arrays, and Reverse flips one array in place.
 */
using System;

namespace ProtoCSStruct
{
    internal static class ByteArray
    {
        private const int CopyThreshold = 12;

        internal static void Copy(byte[] src, int srcOffset, byte[] dst, int dstOffset, int count)
        {
            // A count of 13 or more goes through Buffer.BlockCopy; 12 or fewer use the byte loop
            // below.
            if (count > CopyThreshold)
            {
                Buffer.BlockCopy(src, srcOffset, dst, dstOffset, count);
            }
            else
            {
                int srcEnd = srcOffset + count;
                for (int index = srcOffset; index < srcEnd; ++index)
                    dst[dstOffset++] = src[index];
            }
        }

        internal static void Reverse(byte[] bytes)
        {
            int first = 0;
            // Swaps ends toward the middle: length 4 swaps 0 with 3, then 1 with 2; length 0 or 1
            // swaps nothing.
            for (int last = bytes.Length - 1; first < last; ++first)
            {
                byte swap = bytes[first];
                bytes[first] = bytes[last];
                bytes[last] = swap;
                --last;
            }
        }
    }
}
