/*
 * Holds one parsed message and computes its fixed byte size for a struct layout. Calc runs once
 * per message, guarded by the SizeOf sentinel. CalcStructSize walks the fields in number order and
 * recurses into nested messages through GetMessageSize, which also detects a message that contains
 * itself.
 */
namespace ProtoCSStruct
{
    using System;
    using System.Collections.Generic;

    public class ProtoMessage
    {
        /// <summary>
        /// 默认按8字节对齐
        /// </summary>
        public int AlignByte;

        /// <summary>
        /// 这个消息是否是非托管类型，非托管类型的本质就是相同类型，无内存空隙的数据存储
        /// </summary>
        public bool Unsafe;

        /// <summary>
        /// int.MaxValue means "not yet computed" and lets the size be calculated lazily, once;
        /// -1 means "being computed".
        /// </summary>
        int SizeOf = int.MaxValue;

        public string Name;
        public List<ProtoMessageField> Fields = new List<ProtoMessageField>();
        public Dictionary<string, ProtoMessageField> FieldsMap = new Dictionary<string, ProtoMessageField>();
        /// <summary>
        /// Triggers Calc for a nested message that is not yet sized, so the order in which messages
        /// are sized does not matter.
        /// </summary>
        public int GetMessageSize()
        {
            if(SizeOf == -1)
            {
                // A message type that contains itself, directly or indirectly, has no fixed size.
                ExceptionUtils.Throw("parse error, message {0} contains itself", Name);
            }
            if(SizeOf == int.MaxValue)
            {
                Calc();
            }
            return SizeOf;
        }

        public void Calc()
        {
            if(SizeOf != int.MaxValue)
            {
                return;
            }
            CalcStructSize();
            CalcUnsafe();
        }

        void CalcStructSize()
        {
            // Layout works in 8-byte slots. Int32 and Int64 are padded to their natural alignment,
            // a nested message to 8, while bool, bytes and strings are not padded.
            AlignByte = 8;
            // Marking -1 before the loop makes a cycle back to this message hit the check in
            // GetMessageSize instead of recursing forever.
            SizeOf = -1;
            // size is the offset inside the current 8-byte slot, and totalSize counts the bytes of
            // completed slots. Trace for two int64 fields: the first leaves size at 8, because the
            // loop needs size above 8. The second raises it to 16, and one slot moves to
            // totalSize. The leftover 8 adds a final slot, giving 16.
            int size = 0;
            int totalSize = 0;
            foreach (var msgFiled in Fields)
            {
                int oneSize = 0;
                int count = 1;
                if (msgFiled.IsRepeated == true || msgFiled.FieldType == FieldType.Bytes)
                {
                    count = msgFiled.RepeatedCount;
                }

                if (msgFiled.FieldType == FieldType.Bool || msgFiled.FieldType == FieldType.Bytes)
                {
                    oneSize = 1;
                }
                else if (msgFiled.FieldType == FieldType.Int32 || msgFiled.FieldType == FieldType.UInt32 || msgFiled.FieldType == FieldType.Enum)
                {
                    oneSize = 4;
                    if (size % 4 != 0)
                    {
                        size += 4 - size % 4;
                    }
                }
                else if (msgFiled.FieldType == FieldType.Int64 || msgFiled.FieldType == FieldType.UInt64)
                {
                    oneSize = 8;
                    if (size % 8 != 0)
                    {
                        size += 8 - size % 8;
                    }
                }
                else if (msgFiled.FieldType == FieldType.String)
                {
                    // A string takes two bytes per character plus one extra 8-byte slot, so
                    // stringlength 16 takes 40 bytes.
                    oneSize = msgFiled.StringLength * 2 + AlignByte;
                }
                else if (msgFiled.FieldType == FieldType.Message)
                {
                     oneSize = msgFiled.Message.GetMessageSize();
                    if (size % 8 != 0)
                    {
                        size += 8 - size % 8;
                    }
                }
                oneSize *= count;
                // Repeated and bytes buffers are rounded up to a multiple of 8 and given one more
                // 8-byte slot. For repeated int32 with count 3, 12 bytes round to 16, then 24 in
                // total.
                if (msgFiled.IsRepeated == true || msgFiled.FieldType == FieldType.Bytes)
                {
                    msgFiled.RepeatedFiledBuffSize = oneSize;
                    if(msgFiled.RepeatedFiledBuffSize % AlignByte != 0)
                    {
                        msgFiled.RepeatedFiledBuffSize += AlignByte - msgFiled.RepeatedFiledBuffSize % AlignByte;
                    }
                    oneSize = msgFiled.RepeatedFiledBuffSize + AlignByte;
                }
                size += oneSize;
                while (size > AlignByte)
                {
                    totalSize += AlignByte;
                    size -= AlignByte;
                }
            }
            if (size > 0)
            {
                totalSize += AlignByte;
                size = 0;
            }
            // A message with no sized fields still takes one 8-byte slot. Field types not listed
            // above add nothing.
            if (totalSize == 0)
            {
                SizeOf = AlignByte;
                return;
            }
            SizeOf = totalSize;
        }

        void CalcUnsafe()
        {
            // Unsafe is set to false for every message, whatever its fields.
            Unsafe = false;
        }
    }
}
