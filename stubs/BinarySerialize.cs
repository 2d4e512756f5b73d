// Stand-in for the game's BinarySerialize library, which is not to be had here. It holds only the
// members that the generated class files (X_class.cs) call, and writes real protobuf: varints,
// length-prefixed strings and messages. It is not compiled into the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BinarySerialize
{
    [AttributeUsage(AttributeTargets.Field)]
    public class BinSerializeMemberAttribute : Attribute
    {
        public BinSerializeMemberAttribute(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }

    public static class ProtocolParser
    {
        public static void WriteUInt32(Stream stream, uint value)
        {
            WriteUInt64(stream, value);
        }

        internal static void WriteUInt64(Stream stream, ulong value)
        {
            while (value > 0x7f)
            {
                stream.WriteByte((byte)((value & 0x7f) | 0x80));
                value >>= 7;
            }
            stream.WriteByte((byte)value);
        }
    }

    /// <summary>
    /// A small pool of streams for nested and packed data.
    /// </summary>
    public static class Helper
    {
        static readonly Stack<MemoryStream> pool = new Stack<MemoryStream>();

        public static MemoryStream GetMemoryStream()
        {
            return pool.Count > 0 ? pool.Pop() : new MemoryStream();
        }

        public static void RecycleMemoryStream(ref MemoryStream stream)
        {
            stream.SetLength(0);
            pool.Push(stream);
            stream = null;
        }
    }

    public abstract class ClassMessage
    {
        public abstract void WriteTo(MemoryStream output);

        public abstract void ReadFrom(MemoryStream stream);

        protected static void WriteTo_UInt32(MemoryStream output, uint value)
        {
            ProtocolParser.WriteUInt32(output, value);
        }

        /// <summary>
        /// A negative value is sign-extended to ten bytes, as protobuf writes an int32.
        /// </summary>
        protected static void WriteTo_Int32(MemoryStream output, int value)
        {
            ProtocolParser.WriteUInt64(output, (ulong)(long)value);
        }

        protected static void WriteTo_UInt64(MemoryStream output, ulong value)
        {
            ProtocolParser.WriteUInt64(output, value);
        }

        protected static void WriteTo_Int64(MemoryStream output, long value)
        {
            ProtocolParser.WriteUInt64(output, (ulong)value);
        }

        protected static void WriteTo_Bool(MemoryStream output, bool value)
        {
            output.WriteByte(value ? (byte)1 : (byte)0);
        }

        protected static void WriteTo_Enum(MemoryStream output, int value)
        {
            WriteTo_Int32(output, value);
        }

        protected static void WriteTo_String(MemoryStream output, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            ProtocolParser.WriteUInt32(output, (uint)bytes.Length);
            output.Write(bytes, 0, bytes.Length);
        }

        protected static void WriteTo_Message(MemoryStream output, ClassMessage message)
        {
            MemoryStream body = Helper.GetMemoryStream();
            message.WriteTo(body);
            ProtocolParser.WriteUInt32(output, (uint)body.Length);
            body.WriteTo(output);
            Helper.RecycleMemoryStream(ref body);
        }
    }
}
