/*
 * Computes protobuf wire-format tags and the encoded byte sizes of varint values. A tag packs a
 * field number above a three-bit wire type. The size helpers route each scalar kind to the 32- or
 * 64-bit varint length calculation, which counts seven payload bits per byte.
 */
using System;

namespace ProtoCSStruct
{
    public static class WireFormat
    {
        private const int TagTypeBits = 3;
        /// <summary>
        /// The low three bits of a tag, mask value 7, hold the wire type.
        /// </summary>
        private const uint TagTypeMask = (1 << TagTypeBits) - 1;

        public static int ComputeTagSize(uint tag)
        {
            return ComputeRawVarint32Size(tag);
        }

        public static WireType GetTagWireType(uint tag)
        {
            return (WireType)(tag & TagTypeMask);
        }

        public static int GetTagFieldNumber(uint tag)
        {
            return (int)(tag >> TagTypeBits);
        }

        public static uint MakeTag(int fieldNumber, WireType wireType)
        {
            // Field 1 with LengthDelimited (2) gives (1 << 3) | 2 = 10; GetTagFieldNumber and
            // GetTagWireType reverse this.
            return (uint)(fieldNumber << TagTypeBits) | (uint)wireType;
        }

        public static uint MakeTag(int fieldNumber, FieldType fieldType)
        {
            var wireType = GetWireTypeFiledType(fieldType);
            return MakeTag(fieldNumber, wireType);
        }

        public static WireType GetWireTypeFiledType(FieldType type)
        {
            // Strings, messages and bytes are length-prefixed; every other FieldType, including
            // ones not named in the next test, maps to Varint.
            if (type == FieldType.String || type == FieldType.Message || type == FieldType.Bytes)
            {
                return WireType.LengthDelimited;
            }
            if (type == FieldType.Bool || type == FieldType.Enum || type ==FieldType.Int32 || type == FieldType.UInt32 || type == FieldType.Int64 )
            {
                return WireType.Varint;
            }
            return WireType.Varint;

        }

        /// <summary>
        /// Each test checks whether all bits above the next 7-bit boundary are zero. For example,
        /// 300 has bits beyond 7 but none beyond 14, so it takes 2 bytes, and any value of 2^28 or
        /// more takes 5.
        /// </summary>
        public static int ComputeRawVarint32Size(uint value)
        {
            // Handle two popular special cases up front ...
            if ((value & (0xffffffff << 7)) == 0)
            {
                return 1;
            }
            if ((value & (0xffffffff << 14)) == 0)
            {
                return 2;
            }
            // ... leaving us with 8 remaining, which we can divide and conquer
            if ((value & (0xffffffff << 21)) == 0)
            {
                return 3;
            }
            if ((value & (0xffffffff << 28)) == 0)
            {
                return 4;
            }
            return 5;
        }

        public static int ComputeRawVarint64Size(ulong value)
        {
            // Handle two popular special cases up front ...
            if ((value & (0xffffffffffffffffL << 7)) == 0L)
            {
                return 1;
            }
            if ((value & (0xffffffffffffffffL << 14)) == 0L)
            {
                return 2;
            }
            // ... leaving us with 8 remaining, which we can divide and conquer
            if ((value & (0xffffffffffffffffL << 21)) == 0L)
            {
                return 3;
            }
            if ((value & (0xffffffffffffffffL << 28)) == 0L)
            {
                return 4;
            }
            if ((value & (0xffffffffffffffffL << 35)) == 0L)
            {
                return 5;
            }
            if ((value & (0xffffffffffffffffL << 42)) == 0L)
            {
                return 6;
            }
            if ((value & (0xffffffffffffffffL << 49)) == 0L)
            {
                return 7;
            }
            if ((value & (0xffffffffffffffffL << 56)) == 0L)
            {
                return 8;
            }
            // Only bit 63 remains: a value without it fits in 9 bytes, and one with it needs 10.
            if ((value & (0xffffffffffffffffL << 63)) == 0L)
            {
                return 9;
            }
            return 10;
        }

        public static int ComputeLengthSize(int length)
        {
            // The length is cast to uint and sized as an unsigned varint; 200 takes 2 bytes.
            return ComputeRawVarint32Size((uint)length);
        }

        public static int ComputeEnumSize(int value)
        {
            return ComputeInt32Size(value);
        }

        public static int ComputeUInt32Size(uint value)
        {
            return ComputeRawVarint32Size(value);
        }

        public static int ComputeBoolSize(bool value)
        {
            // A bool is encoded as one varint byte whatever its value.
            return 1;
        }

        public static int ComputeInt32Size(int value)
        {
            // A negative value sign-extends to 64 bits with the top bit set, so it takes the full
            // 10 bytes; -1 gives 10.
            if (value >= 0)
            {
                return ComputeRawVarint32Size((uint)value);
            }
            else
            {
                // Must sign-extend.
                return 10;
            }
        }

        public static int ComputeInt64Size(long value)
        {
            // The cast keeps the bit pattern, so a negative long has bit 63 set and sizes to 10
            // bytes.
            return ComputeRawVarint64Size((ulong)value);
        }

        public static int ComputeUInt64Size(ulong value)
        {
            return ComputeRawVarint64Size(value);
        }

        /// <summary>
        /// Values are the protobuf wire types and fill the low three bits of a tag.
        /// </summary>
        public enum WireType : uint
        {
            Varint = 0,
            Fixed64 = 1,
            LengthDelimited = 2,
            StartGroup = 3,
            EndGroup = 4,
            Fixed32 = 5,
        }
    }
}
