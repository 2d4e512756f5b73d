/*
 * FixedStructString16 stores up to 16 chars inline, with Count marking how many are in use. Its
 * readers all work from the first Count chars: string conversion, span access, comparison, size
 * calculation and stream I/O. The partial Repeated structs keep elements in a fixed byte buffer
 * with a Count. Add checks capacity before claiming the slot at the old Count. RemoveAll and Clear
 * only reset Count, and CopyFrom sets Count before copying elements in by index. The packed
 * containers size themselves as tag, length prefix and data.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ProtoCSStruct
{
   unsafe public struct FixedStructString16
    {
        #region 属性公共方法
        /// <summary>
        /// Capacity is measured in chars, not bytes. SetString keeps at most this many, and
        /// ReadFrom passes it as the limit.
        /// </summary>
        public const int BuffSize = 16;

        /// <summary>
        /// Count is the number of chars in use. Chars past Count stay in the buffer, but the
        /// methods here ignore them.
        /// </summary>
        public int Count;
        public fixed char m_buff[BuffSize];

        /// <summary>
        /// Count is assigned before SetString is called on this. SetString itself zeroes Count and
        /// then stores the new length.
        /// </summary>
        public FixedStructString16(string value)
        {
            this.Count = 0;
            this.SetString(value);
        }

        /// <summary>
        /// String长度
        /// </summary>
        public int Length
        {
            get
            {
                return Count;
            }
        }

        /// <summary>
        /// 字符串是否空
        /// </summary>
        /// <returns>true或false</returns>
        public bool IsEmpty()
        {
            return Count == 0;
        }

        /// <summary>
        /// 获取字符串的最大长度
        /// </summary>
        /// <returns>字符串的最大长度</returns>
        public int MaxLength()
        {
            return BuffSize;
        }

        /// <summary>
        /// 清除字符串
        /// </summary>
        public void Clear()
        {
            // Only Count is reset. The chars stay in m_buff but fall outside Count.
            if (Count != 0)
            {
                Count = 0;
            }
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <returns>字符串</returns>
        public string GetString()
        {
            // Appends exactly Count chars from the pinned buffer, so an empty string gives "". The
            // extra capacity of 4 has no effect on the result.
            StringBuilder sb = new StringBuilder(Count + 4);
			fixed (char* p = m_buff)
            {
                sb.Append(p, Count);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 用字符串设置它的值
        /// </summary>
        /// <param name="value">字符串</param>
        public void SetString(string value)
        {
            // Count is zeroed before the null check, so both null and "" leave an empty string.
            // Longer input is truncated: a 20-char value stores its first 16 chars and sets Count
            // to 16.
            Count = 0;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            fixed (char* p = m_buff)
            {
                for (int i = 0; i < value.Length && i < BuffSize; i++)
                {
                    p[i] = value[i];
                }

                Count = value.Length < BuffSize ? value.Length : BuffSize;
            }
        }

        /// <summary>
        /// 复制一个字符串给自己
        /// </summary>
        /// <param name="other">字符串</param>
        public void CopyFrom(ref FixedStructString16 other)
        {
            // Copies through the other string's span into SetString(Span), so the same 16-char cap
            // applies.
            SetString(other.GetPtr());
        }

        /// <summary>
        /// 高性能接口 var span = GetPtr(); ToString 默认重写调用GetString
        /// </summary>
        /// <returns>字符串</returns>
        public override string ToString()
        {
            return GetString();
        }

        /// <summary>
        /// 用字符串设置它的值
        /// </summary>
        /// <param name="value">字符串</param>
        public void SetString(Span<char> value)
        {
            // Uses the same copy and truncation as SetString(string). An empty span leaves Count
            // at 0.
            Count = 0;
            if (value.Length == 0)
            {
                return;
            }

            fixed (char* p = m_buff)
            {
                for (int i = 0; i < value.Length && i < BuffSize; i++)
                {
                    p[i] = value[i];
                }

                Count = value.Length < BuffSize ? value.Length : BuffSize;
            }
        }

        public Span<char> GetPtr()
        {
			// Returns a span of Count chars starting at m_buff. Writing through it changes this
			// string's chars without changing Count.
			fixed (char* p = m_buff)
            {
                return new Span<char>(p, Count);
            }
        }

        /// <summary>
        /// 比较字符串是否相等
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns>true或false</returns>
        public bool Equals(string value)
        {
            // A null string counts as equal to an empty value, so Equals(null) is true exactly
            // when Count is 0.
            if (value is null)
            {
                return Count == 0;
            }

            // Lengths are compared first. Because at most 16 chars are stored, a 17-char value
            // never matches, even if its first 16 chars do.
            if (value.Length != Count)
            {
                return false;
            }

			fixed (char* p = m_buff)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (p[i] != value[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 比较字符串是否相等
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns>true或false</returns>
        public bool Equals(Span<char> value)
        {
            // There is no null case here. An empty span equals only an empty string.
            if (value.Length != Count)
            {
                return false;
            }

			fixed (char* p = m_buff)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (p[i] != value[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 禁止调用
        /// </summary>
        /// <param name="obj">禁止调用</param>
        /// <returns>禁止调用</returns>
        [Obsolete("Shield base object ValueType.Equals method, ValueType.Equals return is wrong", true)]
        public new bool Equals(object obj)
        {
            // Obsolete with error set to true makes any direct call a compile error. The throw
            // covers any call that still reaches it at run time.
            throw new ArgumentOutOfRangeException(string.Format("Method Equals(object obj) forbidden!!!"));
        }

        /// <summary>
        /// 计算序列化之后字节数量
        /// </summary>
        /// <returns>序列化之后字节数量</returns>
        public int CalculateSize()
        {
			fixed (char* p = m_buff)
            {
                // The result is a byte count from CodedOutputStream.Utf8Encoding for the Count
                // chars, so it can differ from Length.
                return CodedOutputStream.Utf8Encoding.GetByteCount(p, Count);
            }
        }

        /// <summary>
        /// 写入流
        /// </summary>
        /// <param name="output">流</param>
        public void WriteTo(CodedOutputStream output)
        {
			fixed (char* p = m_buff)
            {
                // Writes the same Count chars that CalculateSize measured.
                output.WriteFixedStructString(p, Count);
            }
        }

        /// <summary>
        /// 从流写入
        /// </summary>
        /// <param name="input">流</param>
        public void ReadFrom(CodedInputStream input)
        {
			fixed (char* p = m_buff)
            {
                // Count becomes the value returned by ReadFixedStructString, which is given
                // BuffSize as the capacity of m_buff.
                Count = input.ReadFixedStructString(p, BuffSize);
            }
        }
        #endregion
    }

   unsafe public partial struct RepeatedFixedStructString16_8
    {
        #region 属性公共方法
        /// <summary>
        /// Raw bytes that hold the element structs. BuffSize is private while MaxCount is public.
        /// </summary>
        private const int BuffSize = 320;
        public const int MaxCount = 8;

        public int Count;
        public fixed byte Buffer[BuffSize];

        /// <summary>
        /// 获取数量
        /// </summary>
		/// <returns>数量</returns>
        public int GetCount()
        {
            return Count;
        }

        /// <summary>
        /// 获取容器容量
        /// </summary>
		/// <returns>数量</returns>
        public int GetMaxCount()
        {
            return MaxCount;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(ref FixedStructString16 item)
        {
            // Capacity is checked before Count changes, so a full container throws and stays
            // unchanged.
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedFixedStructString16_8 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            // Count++ passes the old Count as the slot index while Count already includes the new
            // element. Example: with Count 3, slot 3 is filled and Count becomes 4.
            ref FixedStructString16 my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(FixedStructString16 item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedFixedStructString16_8 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref FixedStructString16 my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(string item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedFixedStructString16_8 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref FixedStructString16 my = ref Get(Count++);
            // The text is stored through SetString, so anything past 16 chars is dropped.
            my.SetString(item);
        }

        /// <summary>
        /// 复制数据从其他
        /// </summary>
		/// <param name="other">其他</param>
        public void CopyFrom(ref RepeatedFixedStructString16_8 other)
        {
            // Count is set first so that indices up to other.Count - 1 are in range. Each element
            // then copies through FixedStructString16.CopyFrom.
            Count = other.Count;
            for(int i = 0; i < Count; i++)
            {
                this[i].CopyFrom(ref other[i]);
            }
        }

        /// <summary>
        /// 移除全部
        /// </summary>
        public void RemoveAll()
        {
            // Only Count is reset. Element bytes stay in Buffer.
            Count = 0;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            if (Count != 0)
            {
                Count = 0;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Output looks like {"ab","cd",}, with a comma after every element including the last.
            // An empty container gives {}.
            sb.Append('{');
            for (int i = 0; i < Count; i++)
            {
                sb.Append('\"');
                sb.Append(Get(i).ToString());
                sb.Append('\"');
                sb.Append(',');
            }
            sb.Append('}');

            return sb.ToString();
        }
        #endregion
    }

   unsafe public partial struct RepeatedDBIDValue_4
    {
        #region 属性公共方法
        private const int BuffSize = 64;
        public const int MaxCount = 4;

        public int Count;
        public fixed byte Buffer[BuffSize];

        /// <summary>
        /// 获取数量
        /// </summary>
		/// <returns>数量</returns>
        public int GetCount()
        {
            return Count;
        }

        /// <summary>
        /// 获取容器容量
        /// </summary>
		/// <returns>数量</returns>
        public int GetMaxCount()
        {
            return MaxCount;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(ref DBIDValue item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedDBIDValue_4 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            // Same slot claim as the other Add overloads: the old Count is the index, and Count
            // grows before Get checks it.
            ref DBIDValue my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(DBIDValue item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedDBIDValue_4 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref DBIDValue my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 复制数据从其他
        /// </summary>
		/// <param name="other">其他</param>
        public void CopyFrom(ref RepeatedDBIDValue_4 other)
        {
            Count = other.Count;
            for(int i = 0; i < Count; i++)
            {
                // Each element copies through its own CopyFrom rather than by assignment.
                this[i].CopyFrom(ref other[i]);
            }
        }

        /// <summary>
        /// 移除全部
        /// </summary>
        public void RemoveAll()
        {
            Count = 0;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            if (Count != 0)
            {
                Count = 0;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Prints an opening brace and newline, then [index]: before each element's ToString,
            // then a closing brace. An empty container gives a brace, a newline and a brace.
            sb.Append("{\n");
            for (int i = 0; i < Count; i++)
            {
                sb.Append("[" + i.ToString() + "]:");
                sb.Append(Get(i).ToString());
            }
            sb.Append('}');

            return sb.ToString();
        }
        #endregion
    }

   unsafe public partial struct RepeatedByte_16
    {
        #region 属性公共方法
        /// <summary>
        /// Each element is one byte, so BuffSize equals MaxCount.
        /// </summary>
        private const int BuffSize = 16;
        public const int MaxCount = 16;

        public int Count;
        public fixed byte Buffer[BuffSize];

        /// <summary>
        /// 获取数量
        /// </summary>
		/// <returns>数量</returns>
        public int GetCount()
        {
            return Count;
        }

        /// <summary>
        /// 获取容器容量
        /// </summary>
		/// <returns>数量</returns>
        public int GetMaxCount()
        {
            return MaxCount;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(ref byte item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedByte_16 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref byte my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(byte item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedByte_16 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref byte my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 复制数据从其他
        /// </summary>
		/// <param name="other">其他</param>
        public void CopyFrom(ref RepeatedByte_16 other)
        {
            Count = other.Count;
            for(int i = 0; i < Count; i++)
            {
                // Bytes are plain values, copied by assignment through the ref indexer.
                this[i] = other[i];
            }
        }

        /// <summary>
        /// 移除全部
        /// </summary>
        public void RemoveAll()
        {
            Count = 0;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            if (Count != 0)
            {
                Count = 0;
            }
        }

        /// <summary>
        /// Packed size: 0 when empty, otherwise length prefix, tag and data. Example: a datasize of
        /// 3 with a one-byte tag and one-byte length prefix gives 1 + 1 + 3 = 5.
        /// </summary>
        public int CalculateSize(uint tag)
        {
          if(Count == 0)
          {
            return 0;
          }

          int datasize = CalculateDataSize();
          return WireFormat.ComputeLengthSize(datasize) +
            WireFormat.ComputeTagSize(tag) +
            datasize;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each byte prints in decimal, for example {1,255,}.
            sb.Append('{');
            for (int i = 0; i < Count; i++)
            {
                sb.Append(Get(i).ToString());
                sb.Append(',');
            }
            sb.Append('}');

            return sb.ToString();
        }
        #endregion
    }

   unsafe public partial struct RepeatedInt_8
    {
        #region 属性公共方法
        /// <summary>
        /// 32 bytes hold 8 ints at 4 bytes each.
        /// </summary>
        private const int BuffSize = 32;
        public const int MaxCount = 8;

        public int Count;
        public fixed byte Buffer[BuffSize];

        /// <summary>
        /// 获取数量
        /// </summary>
		/// <returns>数量</returns>
        public int GetCount()
        {
            return Count;
        }

        /// <summary>
        /// 获取容器容量
        /// </summary>
		/// <returns>数量</returns>
        public int GetMaxCount()
        {
            return MaxCount;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(ref int item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedInt_8 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref int my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
		/// <param name="item">添加对象</param>
        public void Add(int item)
        {
            if (Count >= MaxCount)
            {
                string message = string.Format("class RepeatedInt_8 count{0}", Count);
                throw new ArgumentOutOfRangeException(message);
            }
            ref int my = ref Get(Count++);
            my = item;
        }

        /// <summary>
        /// 复制数据从其他
        /// </summary>
		/// <param name="other">其他</param>
        public void CopyFrom(ref RepeatedInt_8 other)
        {
            Count = other.Count;
            for(int i = 0; i < Count; i++)
            {
                // Ints are plain values, copied by assignment through the ref indexer.
                this[i] = other[i];
            }
        }

        /// <summary>
        /// 移除全部
        /// </summary>
        public void RemoveAll()
        {
            Count = 0;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            if (Count != 0)
            {
                Count = 0;
            }
        }

        /// <summary>
        /// An empty container costs 0 bytes, so no tag or length is counted for it.
        /// </summary>
        public int CalculateSize(uint tag)
        {
          if(Count == 0)
          {
            return 0;
          }

          int datasize = CalculateDataSize();
          return WireFormat.ComputeLengthSize(datasize) +
            WireFormat.ComputeTagSize(tag) +
            datasize;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Output looks like {5,-1,}, with a trailing comma after the last element.
            sb.Append('{');
            for (int i = 0; i < Count; i++)
            {
                sb.Append(Get(i).ToString());
                sb.Append(',');
            }
            sb.Append('}');

            return sb.ToString();
        }
        #endregion
    }
}
