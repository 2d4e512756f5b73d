using System;

namespace ProtoCSStruct
{
    /// <summary>
    /// Reads protobuf wire format from a byte array. Init re-points it at a new array, so one stream
    /// serves many parses.
    /// </summary>
    public sealed class CodedInputStream
    {
        byte[] buffer;
        int bufferPos;
        // Absolute position where the current message ends; PushLimit narrows it for nested data.
        int currentLimit;
        uint lastTag;

        public CodedInputStream(byte[] buffer)
        {
            Init(buffer);
        }

        public void Init(byte[] buffer)
        {
            this.buffer = ProtoPreconditions.CheckNotNull(buffer, "buffer");
            bufferPos = 0;
            currentLimit = buffer.Length;
            lastTag = 0;
        }

        public bool ReachedLimit
        {
            get
            {
                return bufferPos >= currentLimit;
            }
        }

        /// <summary>
        /// Returns 0 at the end of the input or of the current limit.
        /// </summary>
        public uint ReadTag()
        {
            if (ReachedLimit)
            {
                lastTag = 0;
                return 0;
            }
            lastTag = ReadRawVarint32();
            if (WireFormat.GetTagFieldNumber(lastTag) == 0)
            {
                throw new InvalidProtocolBufferException("protocol message has an invalid tag (field number 0)");
            }
            return lastTag;
        }

        /// <summary>
        /// Consumes the next tag only when it equals the given one, so a repeated field can read its
        /// following elements.
        /// </summary>
        public bool MaybeConsumeTag(uint tag)
        {
            if (ReachedLimit)
            {
                return false;
            }
            int pos = bufferPos;
            if (ReadRawVarint32() == tag)
            {
                lastTag = tag;
                return true;
            }
            bufferPos = pos;
            return false;
        }

        /// <summary>
        /// A nested message's fields must end with its limit, where ReadTag gave 0.
        /// </summary>
        public void CheckReadEndOfStreamTag()
        {
            if (lastTag != 0)
            {
                throw new InvalidProtocolBufferException("protocol message ended before its data did");
            }
        }

        public void SkipLastField()
        {
            switch (WireFormat.GetTagWireType(lastTag))
            {
                case WireFormat.WireType.Varint:
                    ReadRawVarint64();
                    break;
                case WireFormat.WireType.Fixed64:
                    SkipRawBytes(8);
                    break;
                case WireFormat.WireType.Fixed32:
                    SkipRawBytes(4);
                    break;
                case WireFormat.WireType.LengthDelimited:
                    SkipRawBytes(ReadLength());
                    break;
                case WireFormat.WireType.StartGroup:
                    uint endTag = WireFormat.MakeTag(WireFormat.GetTagFieldNumber(lastTag), WireFormat.WireType.EndGroup);
                    uint tag;
                    while ((tag = ReadTag()) != endTag)
                    {
                        if (tag == 0)
                        {
                            throw InvalidProtocolBufferException.TruncatedMessage();
                        }
                        SkipLastField();
                    }
                    break;
                default:
                    throw new InvalidProtocolBufferException("protocol message has an invalid wire type");
            }
        }

        /// <summary>
        /// Limits the reader to the next byteLimit bytes; returns the old limit for PopLimit.
        /// </summary>
        public int PushLimit(int byteLimit)
        {
            CheckAvailable(byteLimit);
            int oldLimit = currentLimit;
            currentLimit = bufferPos + byteLimit;
            return oldLimit;
        }

        public void PopLimit(int oldLimit)
        {
            currentLimit = oldLimit;
        }

        public int ReadLength()
        {
            return (int)ReadRawVarint32();
        }

        public int ReadInt32()
        {
            return (int)ReadRawVarint32();
        }

        public uint ReadUInt32()
        {
            return ReadRawVarint32();
        }

        public long ReadInt64()
        {
            return (long)ReadRawVarint64();
        }

        public ulong ReadUInt64()
        {
            return ReadRawVarint64();
        }

        public bool ReadBool()
        {
            return ReadRawVarint64() != 0;
        }

        public int ReadEnum()
        {
            return (int)ReadRawVarint32();
        }

        public byte ReadRawByte()
        {
            CheckAvailable(1);
            return buffer[bufferPos++];
        }

        /// <summary>
        /// Reads a length-prefixed UTF-8 string into chars; a string longer than maxCount keeps its
        /// first maxCount chars. Returns the number of chars stored.
        /// </summary>
        public unsafe int ReadFixedStructString(char* chars, int maxCount)
        {
            int length = ReadLength();
            CheckAvailable(length);
            var bytes = new ReadOnlySpan<byte>(buffer, bufferPos, length);
            bufferPos += length;
            var dest = new Span<char>(chars, maxCount);
            if (CodedOutputStream.Utf8Encoding.GetCharCount(bytes) <= maxCount)
            {
                return CodedOutputStream.Utf8Encoding.GetChars(bytes, dest);
            }
            CodedOutputStream.Utf8Encoding.GetString(bytes).AsSpan(0, maxCount).CopyTo(dest);
            return maxCount;
        }

        /// <summary>
        /// A negative int32 is written as ten bytes; its low 32 bits are the value.
        /// </summary>
        uint ReadRawVarint32()
        {
            return (uint)ReadRawVarint64();
        }

        ulong ReadRawVarint64()
        {
            ulong result = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadRawByte();
                result |= (ulong)(b & 0x7f) << shift;
                if (b < 0x80)
                {
                    return result;
                }
            }
            throw new InvalidProtocolBufferException("protocol message has a malformed varint");
        }

        void SkipRawBytes(int count)
        {
            CheckAvailable(count);
            bufferPos += count;
        }

        void CheckAvailable(int count)
        {
            if (count < 0)
            {
                throw new InvalidProtocolBufferException("protocol message has a negative size");
            }
            if (count > currentLimit - bufferPos)
            {
                throw InvalidProtocolBufferException.TruncatedMessage();
            }
        }
    }
}
