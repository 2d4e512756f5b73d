using System;

namespace ProtoCSStruct
{
    internal static class ByteArray
    {
        private const int CopyThreshold = 12;

        internal static void Copy(byte[] src, int srcOffset, byte[] dst, int dstOffset, int count)
        {
            // Copies of 12 bytes or fewer use a byte loop. Longer ones go through
            // Buffer.BlockCopy.
            if (count > CopyThreshold)
            {
                Buffer.BlockCopy(src, srcOffset, dst, dstOffset, count);
            }
            else
            {
                int num = srcOffset + count;
                for (int index = srcOffset; index < num; ++index)
                    dst[dstOffset++] = src[index];
            }
        }

        /// <summary>
        /// Reverses in place. An empty or one-byte array is left unchanged.
        /// </summary>
        internal static void Reverse(byte[] bytes)
        {
            int index1 = 0;
            for (int index2 = bytes.Length - 1; index1 < index2; ++index1)
            {
                byte num = bytes[index1];
                bytes[index1] = bytes[index2];
                bytes[index2] = num;
                --index2;
            }
        }
    }
}
