// The generated halves of the containers in Struct.cs, as the program writes them for the
// test schema (src/ProtoCSStructTest/game_cs.proto): element access and the wire format.
using System;

namespace ProtoCSStruct
{
    unsafe public partial struct RepeatedFixedStructString16_8
    {
        /// <summary>
        /// Returns a reference to the stored element, so callers can read or change it in place.
        /// Only indexes below Count are reachable, not the full capacity; any other index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ref FixedStructString16 Get(int index)
        {
            if (index < 0 || index >= Count)
            {
                string message = string.Format("class RepeatedFixedStructString16_8 index{0} count{1}", index, Count);
                throw new ArgumentOutOfRangeException(message);
            }
            // Pins the byte buffer and reads it as an array of elements, so element i starts at
            // byte i * sizeof(FixedStructString16).
            fixed (byte* pb = Buffer)
            {
                FixedStructString16* pbs = (FixedStructString16*)pb;
                return ref pbs[index];
            }
        }

        public ref FixedStructString16 this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    string message = string.Format("class RepeatedFixedStructString16_8 index{0} count{1}", index, Count);
                    throw new ArgumentOutOfRangeException(message);
                }
                fixed (byte* pb = Buffer)
                {
                    FixedStructString16* pbs = (FixedStructString16*)pb;
                    return ref pbs[index];
                }
            }
        }

        /// <summary>
        /// Size of the whole repeated field: one tag per element plus each element's length prefix
        /// and body. An empty container adds nothing, matching WriteTo, which then writes no tag.
        /// </summary>
        public int CalculateSize(uint tag)
        {
            if(Count == 0)
            {
                return 0;
            }
            int size = 0;
            size += Count * WireFormat.ComputeTagSize(tag);
            fixed (byte* pb = Buffer)
            {
                FixedStructString16* pbs = (FixedStructString16*)pb;
                for(int i = 0; i < Count; i++)
                {
                        // Example: a 7-byte element adds 7 plus 1 for its length prefix, on top of
                        // its tag counted above.
                        int length = pbs[i].CalculateSize();
                        size += length + WireFormat.ComputeLengthSize(length);
                }
            }
            return size;
        }

        /// <summary>
        /// Writes one tag per element, then the element; the tag is the only thing written here, so
        /// any length prefix comes from the element's WriteTo.
        /// </summary>
        public void WriteTo(CodedOutputStream output, uint tag)
        {
            if(Count == 0)
            {
                return;
            }
            fixed (byte* pb = Buffer)
            {
                FixedStructString16* pbs = (FixedStructString16*)pb;
                for(int i = 0; i < Count; i++)
                {
                        output.WriteTag(tag);
                        pbs[i].WriteTo(output);
                }
            }
        }

        /// <summary>
        /// Runs after the caller has read this field's first tag: the first element is read at
        /// once, and later ones only while MaybeConsumeTag finds the same tag, rewinding when it
        /// does not. Elements go after the current Count, so a field that appears in several places
        /// in the input accumulates. Example: tag A, s1, tag A, s2, tag B stores two strings and
        /// leaves B unread.
        /// </summary>
        public void ReadFrom(CodedInputStream input, uint tag)
        {
            fixed (byte* pb = Buffer)
            {
                FixedStructString16* pbs = (FixedStructString16*)pb;
                do
                {
                    // Capacity is MaxCount; one element more throws MoreDataAvailable instead of
                    // writing past the buffer.
                    if( Count < MaxCount)
                    {
                        pbs[Count++].ReadFrom(input);
                    }
                    else
                    {
                        throw InvalidProtocolBufferException.MoreDataAvailable();
                    }
                } while (input.MaybeConsumeTag(tag));
            }
        }
    }

    unsafe public partial struct RepeatedDBIDValue_4
    {
        /// <summary>
        /// Same rules as the string container's Get: only the first Count elements, returned by
        /// reference.
        /// </summary>
        public ref DBIDValue Get(int index)
        {
            if (index < 0 || index >= Count)
            {
                string message = string.Format("class RepeatedDBIDValue_4 index{0} count{1}", index, Count);
                throw new ArgumentOutOfRangeException(message);
            }
            fixed (byte* pb = Buffer)
            {
                DBIDValue* pbs = (DBIDValue*)pb;
                return ref pbs[index];
            }
        }

        public ref DBIDValue this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    string message = string.Format("class RepeatedDBIDValue_4 index{0} count{1}", index, Count);
                    throw new ArgumentOutOfRangeException(message);
                }
                fixed (byte* pb = Buffer)
                {
                    DBIDValue* pbs = (DBIDValue*)pb;
                    return ref pbs[index];
                }
            }
        }

        /// <summary>
        /// Each message element is encoded as tag, length varint and body, so its cost is tag size
        /// + ComputeLengthSize(body) + body, summed over Count elements.
        /// </summary>
        public int CalculateSize(uint tag)
        {
            if(Count == 0)
            {
                return 0;
            }
            int size = 0;
            size += Count * WireFormat.ComputeTagSize(tag);
            fixed (byte* pb = Buffer)
            {
                DBIDValue* pbs = (DBIDValue*)pb;
                for(int i = 0; i < Count; i++)
                {
                        int length = pbs[i].CalculateSize();
                        size += length + WireFormat.ComputeLengthSize(length);
                }
            }
            return size;
        }

        public void WriteTo(CodedOutputStream output, uint tag)
        {
            if(Count == 0)
            {
                return;
            }
            fixed (byte* pb = Buffer)
            {
                DBIDValue* pbs = (DBIDValue*)pb;
                for(int i = 0; i < Count; i++)
                {
                        output.WriteTag(tag);
                        // The length prefix comes from CalculateSize, so it has to agree with what
                        // the element's WriteTo writes next.
                        int datasize = pbs[i].CalculateSize();
                        output.WriteLength(datasize);
                        pbs[i].WriteTo(output);
                }
            }
        }

        /// <summary>
        /// Each element is length-delimited: its length is read, the stream is limited to that many
        /// bytes, and the element reads fields until ReadTag returns 0 at the limit. PushLimit
        /// throws TruncatedMessage if the length runs past the enclosing limit.
        /// </summary>
        public void ReadFrom(CodedInputStream input, uint tag)
        {
            fixed (byte* pb = Buffer)
            {
                DBIDValue* pbs = (DBIDValue*)pb;
                do
                {
                    int length = input.ReadLength();
                    int oldLimit = input.PushLimit(length);
                    if( Count < MaxCount)
                    {
                        // Clears the slot before reading, so the element starts from its cleared
                        // state rather than from earlier contents of the buffer.
                        pbs[Count].Clear();
                        pbs[Count].ReadFrom(input);
                        Count++;
                    }
                    else
                    {
                        throw InvalidProtocolBufferException.MoreDataAvailable();
                    }
                    // Both checks run before PopLimit: the element must have stopped because
                    // ReadTag hit the limit, and the position must sit exactly at the end of the
                    // element's bytes, or the length prefix was wrong.
                    input.CheckReadEndOfStreamTag();
                    if (!input.ReachedLimit)
                    {
                        throw InvalidProtocolBufferException.TruncatedMessage();
                    }
                    // Restores the enclosing limit before looking for the next tag, which lies
                    // outside this element.
                    input.PopLimit(oldLimit);
                } while (input.MaybeConsumeTag(tag));
            }
        }
    }

    unsafe public partial struct RepeatedByte_16
    {
        public ref byte Get(int index)
        {
            if (index < 0 || index >= Count)
            {
                string message = string.Format("class RepeatedByte_16 index{0} count{1}", index, Count);
                throw new ArgumentOutOfRangeException(message);
            }
            fixed (byte* pb = Buffer)
            {
                byte* pbs = (byte*)pb;
                return ref pbs[index];
            }
        }

        public ref byte this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    string message = string.Format("class RepeatedByte_16 index{0} count{1}", index, Count);
                    throw new ArgumentOutOfRangeException(message);
                }
                fixed (byte* pb = Buffer)
                {
                    byte* pbs = (byte*)pb;
                    return ref pbs[index];
                }
            }
        }

        /// <summary>
        /// Bytes are stored raw, one byte each, so the data size equals Count; it leaves out the
        /// tag and length that WriteTo adds. Example: {0, 1, 0x7f, 0x80, 0xff} gives 5, and 0x80
        /// and 0xff are not varint-encoded.
        /// </summary>
        public int CalculateDataSize()
        {
            if(Count == 0)
            {
                return 0;
            }
            int datasize = 0;
            fixed (byte* pb = Buffer)
            {
                byte* pbs = (byte*)pb;
                for(int i = 0; i < Count; i++)
                {
                    datasize += 1;
                }
            }
            return datasize;
        }

        /// <summary>
        /// Packed layout: a single tag and length for the whole container, then the raw bytes;
        /// nothing is written when it is empty.
        /// </summary>
        public void WriteTo(CodedOutputStream output, uint tag)
        {
            if(Count == 0)
            {
                return;
            }
            int datasize = CalculateDataSize();
            output.WriteTag(tag);
            output.WriteLength(datasize);
            fixed (byte* pb = Buffer)
            {
                byte* pbs = (byte*)pb;
                for(int i = 0; i < Count; i++)
                {
                        output.WriteRawByte(pbs[i]);
                }
            }
        }

        /// <summary>
        /// Reads one length-delimited run of raw bytes, appending after Count; a zero length adds
        /// nothing and pushes no limit. The loop ends exactly at the limit because each read
        /// consumes one byte.
        /// </summary>
        public void ReadFrom(CodedInputStream input, uint tag)
        {
            int length = input.ReadLength();
            if(length > 0)
            {
                int oldLimit = input.PushLimit(length);
                fixed (byte* pb = Buffer)
                {
                    byte* pbs = (byte*)pb;
                    while(!input.ReachedLimit)
                    {
                        var value = input.ReadRawByte();
                        // The byte is consumed before the capacity check, so a run longer than
                        // MaxCount throws on the first byte that does not fit.
                        if( Count < MaxCount)
                        {
                            pbs[Count++] = value;
                        }
                        else
                        {
                            throw InvalidProtocolBufferException.MoreDataAvailable();
                        }
                    }
                }
                input.PopLimit(oldLimit);
            }
        }
    }

    unsafe public partial struct RepeatedInt_8
    {
        public ref int Get(int index)
        {
            if (index < 0 || index >= Count)
            {
                string message = string.Format("class RepeatedInt_8 index{0} count{1}", index, Count);
                throw new ArgumentOutOfRangeException(message);
            }
            fixed (byte* pb = Buffer)
            {
                int* pbs = (int*)pb;
                return ref pbs[index];
            }
        }

        public ref int this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    string message = string.Format("class RepeatedInt_8 index{0} count{1}", index, Count);
                    throw new ArgumentOutOfRangeException(message);
                }
                fixed (byte* pb = Buffer)
                {
                    int* pbs = (int*)pb;
                    return ref pbs[index];
                }
            }
        }

        /// <summary>
        /// Sum of each value's varint size, without tag or length. Example: {1001, -5, 300000}
        /// gives 2 + 10 + 3 = 15, as a negative int32 is sign-extended to ten bytes.
        /// </summary>
        public int CalculateDataSize()
        {
            if(Count == 0)
            {
                return 0;
            }
            int datasize = 0;
            fixed (byte* pb = Buffer)
            {
                int* pbs = (int*)pb;
                for(int i = 0; i < Count; i++)
                {
                    datasize += WireFormat.ComputeInt32Size(pbs[i]);
                }
            }
            return datasize;
        }

        public void WriteTo(CodedOutputStream output, uint tag)
        {
            if(Count == 0)
            {
                return;
            }
            // The length prefix is the byte count of all values, not Count, because each value
            // takes one to ten bytes.
            int datasize = CalculateDataSize();
            output.WriteTag(tag);
            output.WriteLength(datasize);
            fixed (byte* pb = Buffer)
            {
                int* pbs = (int*)pb;
                for(int i = 0; i < Count; i++)
                {
                        output.WriteInt32(pbs[i]);
                }
            }
        }

        /// <summary>
        /// Packed ints: reads varints until the pushed limit. ReadInt32 keeps the low 32 bits of a
        /// ten-byte negative, so -5 reads back as -5. A varint that crosses the limit throws
        /// TruncatedMessage, since ReadRawByte checks against the pushed limit.
        /// </summary>
        public void ReadFrom(CodedInputStream input, uint tag)
        {
            int length = input.ReadLength();
            if(length > 0)
            {
                int oldLimit = input.PushLimit(length);
                fixed (byte* pb = Buffer)
                {
                    int* pbs = (int*)pb;
                    while(!input.ReachedLimit)
                    {
                        var value = input.ReadInt32();
                        if( Count < MaxCount)
                        {
                            pbs[Count++] = value;
                        }
                        else
                        {
                            throw InvalidProtocolBufferException.MoreDataAvailable();
                        }
                    }
                }
                input.PopLimit(oldLimit);
            }
        }
    }
}
