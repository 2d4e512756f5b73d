using System;
using System.Text;

namespace ProtoCSStruct
{
    /// <summary>
    /// Writes protobuf wire format into a byte array that the caller sized, usually from
    /// CalculateSize.
    /// </summary>
    public sealed class CodedOutputStream
    {
        /// <summary>
        /// UTF-8 without a byte order mark; invalid text throws instead of being replaced.
        /// </summary>
        public static readonly Encoding Utf8Encoding = new UTF8Encoding(false, true);

        byte[] buffer;
        int position;

        public CodedOutputStream(byte[] buffer)
        {
            this.buffer = ProtoPreconditions.CheckNotNull(buffer, "buffer");
            position = 0;
        }

        public void WriteTag(uint tag)
        {
            WriteRawVarint32(tag);
        }

        public void WriteLength(int length)
        {
            WriteRawVarint32((uint)length);
        }

        /// <summary>
        /// A negative value is sign-extended to ten bytes, as WireFormat.ComputeInt32Size counts it.
        /// </summary>
        public void WriteInt32(int value)
        {
            if (value >= 0)
            {
                WriteRawVarint32((uint)value);
            }
            else
            {
                WriteRawVarint64((ulong)value);
            }
        }

        public void WriteUInt32(uint value)
        {
            WriteRawVarint32(value);
        }

        public void WriteInt64(long value)
        {
            WriteRawVarint64((ulong)value);
        }

        public void WriteUInt64(ulong value)
        {
            WriteRawVarint64(value);
        }

        public void WriteBool(bool value)
        {
            WriteRawByte(value ? (byte)1 : (byte)0);
        }

        public void WriteEnum(int value)
        {
            WriteInt32(value);
        }

        public void WriteRawByte(byte value)
        {
            buffer[position++] = value;
        }

        /// <summary>
        /// Writes the UTF-8 byte length, then the bytes of count chars.
        /// </summary>
        public unsafe void WriteFixedStructString(char* chars, int count)
        {
            var text = new ReadOnlySpan<char>(chars, count);
            int length = Utf8Encoding.GetByteCount(text);
            WriteLength(length);
            position += Utf8Encoding.GetBytes(text, new Span<byte>(buffer, position, length));
        }

        void WriteRawVarint32(uint value)
        {
            WriteRawVarint64(value);
        }

        void WriteRawVarint64(ulong value)
        {
            while (value > 0x7f)
            {
                WriteRawByte((byte)((value & 0x7f) | 0x80));
                value >>= 7;
            }
            WriteRawByte((byte)value);
        }
    }
}
