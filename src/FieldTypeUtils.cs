/*
 * Naming and validation helpers for code generation. They build generated class names from a
 * length or count, map proto scalar type names to FieldType, and check fixed-string lengths and
 * repeat counts.
 */
using System;

namespace ProtoCSStruct
{
    public static class FieldTypeUtils
    {
        public static string GetFixedStringClassName(int stringlength)
        {
            return "FixedStructString" + stringlength;
        }

        public static string GetRepeatedMessageClassName(string typeName, int repeatedcount)
        {
            return "Repeated" + typeName + "_" + repeatedcount;
        }

        public static FieldType GetFieldType(string type)
        {
            if (type == "int32")
            {
                return FieldType.Int32;
            }
            else if (type == "uint32")
            {
                return FieldType.UInt32;
            }
            else if (type == "int64")
            {
                return FieldType.Int64;
            }
            else if (type == "uint64")
            {
                return FieldType.UInt64;
            }
            else if (type == "bool")
            {
                return FieldType.Bool;
            }
            else if (type == "string")
            {
                return FieldType.String;
            }
            else if (type == "bytes")
            {
                return FieldType.Bytes;
            }
            else
            {
                // Any name outside the seven scalar spellings, including a misspelled one, is
                // treated as a message or enum type.
                return FieldType.MessageOrEnum;
            }
        }

        public static bool IsValidStringLength(int length)
        {
            if (length <= 1)
            {
                return false;
            }
            // Halves while even, so only powers of two from 2 upward pass: 8 → 4 → 2 → 1 passes,
            // while 12 → 6 → 3 fails.
            while (length > 1)
            {
                if (length % 2 != 0) { return false; }
                length /= 2;
            }
            return true;
        }

        public static bool IsValidRepeatedCount(int count)
        {
            if (count <= 1)
            {
                return false;
            }
            // Unlike string lengths, any even count of at least 2 passes, so 6 is accepted here
            // though not as a string length.
            if (count % 2 != 0)
            {
                return false;
            }
            return true;
        }
    }
}
