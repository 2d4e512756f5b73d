/*
 * Generates the C# source of an unsafe struct that stores a string in a fixed-size inline char
 * buffer, named after its capacity. Write emits the constants and fields, then calls each
 * WriteFun_ helper in turn, so the order of those calls is the member order in the output. The
 * emitted members share one rule: Count is the number of valid chars at the front of m_buff, and
 * each accessor reads only that prefix. SetString caps Count at BuffSize. Serialization members
 * delegate to CodedOutputStream and CodedInputStream.
 */
namespace ProtoCSStruct
{
    public class FixedStringWriter
    {
        public FixedStringWriter()
        {


        }

        /// <summary>
        /// The length becomes both the class name suffix and BuffSize, so each distinct length
        /// produces its own struct type.
        /// </summary>
        public void Write(int length, FileWriter fw)
        {
            var classname = FieldTypeUtils.GetFixedStringClassName(length);

            fw.Write("unsafe public struct " + classname);
            fw.Write("{");
            fw.Indent();
            // The capacity is baked into the generated type as a constant; length 32 gives
            // FixedStructString32 with BuffSize = 32 and 32 inline chars.
            fw.Write("public const int BuffSize = " + length + ';');
            // Count is the number of chars in use; chars in m_buff past it are stale and ignored.
            fw.Write("public int Count;");
            fw.Write("public fixed char m_buff[BuffSize];");

            fw.Write("");

            WriteFun_Constructor(classname, fw);

            WriteFun_Length(fw);

            WriteFun_IsEmpty(fw);

            WriteFun_MaxLength(fw);

            WriteFun_Clear(fw);

            WriteFun_Get(classname,fw);

            WriteFun_GetString(fw);

            WriteFun_SetString(fw);

            WriteFun_CopyFrom(classname,fw);

            WriteFun_ToString(fw);

            WriteFun_GetPtr(fw);

            WriteFun_Equals(fw);

            WriteFun_CalculateSize(fw);

            WriteFun_WriteTo(fw);

            WriteFun_ReadFrom(fw);


            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_Constructor(string classname,FileWriter fw)
        {
            fw.Write("public " + classname + "(string value)");
            fw.Write("{");
            fw.Write("  Count = 0;");
            // Construction goes through SetString, so a value longer than BuffSize is truncated
            // the same way as on assignment.
            fw.Write("  SetString(value);");
            fw.Write("}");
            fw.Write("");


        }

        void WriteFun_Length(FileWriter fw)
        {
    
            fw.Write("public int Length => Count;");
            fw.Write("");
        }

        void WriteFun_IsEmpty(FileWriter fw)
        {
            fw.Write("public bool IsEmpty()");
            fw.Write("{");
            fw.Write("  return Count == 0;");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_MaxLength(FileWriter fw)
        {
            fw.Write("public int MaxLength()");
            fw.Write("{");
            fw.Write("  return BuffSize;");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_Clear(FileWriter fw)
        {
            fw.Write("public void Clear()");
            fw.Write("{");
            // Clear only resets Count; the chars stay in m_buff but fall outside the valid prefix.
            fw.Write("  if (Count != 0)");
            fw.Write("  {");
            fw.Write("    Count = 0;");
            fw.Write("  }");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_Get(string classname,FileWriter fw)
        {
            fw.Write("public ref char this[int index]");
            fw.Write("{");

            fw.Write("  get");
            fw.Write("  {");
            // The bound is Count, not BuffSize, so slots beyond the current string cannot be
            // reached through the indexer even though the buffer holds them.
            fw.Write("    if (index < 0 || index >= Count)");
            fw.Write("    {");
            fw.Write("      string message = string.Format(\"class "+classname+" index{0} count{1}\", index, Count);");
            fw.Write("      throw new ArgumentOutOfRangeException(message);");
            fw.Write("    }");
            // Returns a ref into the pinned buffer, letting callers overwrite a char in place
            // without changing Count.
            fw.Write("    fixed (char* p = m_buff)");
            fw.Write("    {");
            fw.Write("      return ref p[index];");
            fw.Write("    }");
            fw.Write("  }");

            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_GetString(FileWriter fw)
        {
            fw.Write("public string GetString()");
            fw.Write("{");
            fw.Write("  StringBuilder sb = new StringBuilder(Count+4);");
            fw.Write("  fixed (char* p = m_buff)");
            fw.Write("  {");
            fw.Write("    sb.Append(p,Count);");
            fw.Write("  }");
            fw.Write("  return sb.ToString();");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_SetString(FileWriter fw)
        {
            fw.Write("public void SetString(string value)");
            fw.Write("{");
            // Count is reset first, so a null or empty value leaves an empty string rather than
            // the previous contents.
            fw.Write("  Count = 0;");
            fw.Write("  if (string.IsNullOrEmpty(value))");
            fw.Write("  {");
            fw.Write("    return;");
            fw.Write("  }");
            fw.Write("  fixed (char* p = m_buff)");
            fw.Write("  {");
            fw.Write("    for ( int i = 0; i < value.Length && i < BuffSize; i++)");
            fw.Write("    {");
            fw.Write("      p[i] = value[i];");
            fw.Write("    }");
            // Input longer than the buffer is cut off: with BuffSize 16 and a 20-char value, the
            // loop copies 16 chars and Count becomes 16.
            fw.Write("    Count = value.Length < BuffSize ? value.Length : BuffSize;");
            fw.Write("  }");
            fw.Write("}");
            fw.Write("");

            // Same copy-and-truncate rule as the string overload, but taking a span so CopyFrom
            // needs no intermediate string.
            fw.Write("public void SetString(Span<char> value)");
            fw.Write("{");
            fw.Write("  Count = 0;");
            fw.Write("  if (value.Length == 0)");
            fw.Write("  {");
            fw.Write("    return;");
            fw.Write("  }");
            fw.Write("  fixed (char* p = m_buff)");
            fw.Write("  {");
            fw.Write("    for ( int i = 0; i < value.Length && i < BuffSize; i++)");
            fw.Write("    {");
            fw.Write("      p[i] = value[i];");
            fw.Write("    }");
            fw.Write("    Count = value.Length < BuffSize ? value.Length : BuffSize;");
            fw.Write("  }");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_CopyFrom(string classname,FileWriter fw)
        {
            fw.Write("public void CopyFrom(ref "+ classname + " other)");
            fw.Write("{");
            // Copies through a span over the other struct's used chars, so this struct's own
            // BuffSize again caps the result.
            fw.Write("  SetString(other.GetPtr());");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_ToString(FileWriter fw)
        {
            fw.Write("public override string ToString()");
            fw.Write("{");
            fw.Write("  return GetString();");
            fw.Write("}");
            fw.Write("");
        }

        void WriteFun_GetPtr(FileWriter fw)
        {
            // The span covers only the Count used chars and points into m_buff itself, so writes
            // through it change this struct.
            fw.Write("public Span<char> GetPtr()");
            fw.Write("{");
            fw.Write("  fixed (char* p = m_buff)");
            fw.Write("  {");
            fw.Write("    return new Span<char>(p, Count);");
            fw.Write("  }");
            fw.Write("}");
            fw.Write("");
        }

        /// <summary>
        /// Emits three Equals members: a string overload, a span overload, and a blocked object
        /// overload.
        /// </summary>
        void WriteFun_Equals(FileWriter fw)
        {
            fw.Write("public bool Equals(string value)");
            fw.Write("{");
            // A null string counts as equal to an empty fixed string: with Count 0, Equals(null)
            // gives true.
            fw.Write("  if (value == null)");
            fw.Write("  {");
            fw.Write("    return Count == 0;");
            fw.Write("  }");
            // Differing lengths fail before any char is compared.
            fw.Write("  if (value.Length != Count)");
            fw.Write("  {");
            fw.Write("    return false;");
            fw.Write("  }");
            fw.Write("  fixed (char* p = m_buff)");
            fw.Write("  {");
            fw.Write("    for (int i = 0; i < value.Length; i++)");
            fw.Write("    {");
            fw.Write("      if (p[i] != value[i])");
            fw.Write("      {");
            fw.Write("        return false;");
            fw.Write("      }");
            fw.Write("    }");
            fw.Write("  }");
            fw.Write("  return true;");
            fw.Write("}");
            fw.Write("");

            fw.Write("public bool Equals(Span<char> value)");
            fw.Write("{");
            fw.Write("  if (value.Length != Count)");
            fw.Write("  {");
            fw.Write("    return false;");
            fw.Write("  }");
            fw.Write("  fixed (char* p = m_buff)");
            fw.Write("  {");
            fw.Write("    for (int i = 0; i < Count; i++)");
            fw.Write("    {");
            fw.Write("      if (p[i] != value[i])");
            fw.Write("      {");
            fw.Write("        return false;");
            fw.Write("      }");
            fw.Write("    }");
            fw.Write("  }");
            fw.Write("  return true;");
            fw.Write("}");
            fw.Write("");

            // The object overload is hidden with new and marked obsolete as an error, so calls
            // that bind to it fail to compile and it throws if reached anyway. Calls through an
            // object reference still use the inherited method, since it is hidden rather than
            // overridden.
            fw.Write("[Obsolete(\"Shield base object ValueType.Equals method, ValueType.Equals return is wrong\", true)]");
            fw.Write("new public bool Equals(object obj)");
            fw.Write("{");
            fw.Write("  string message = string.Format(\"Method Equals(object obj) forbidden!!!\");");
            fw.Write("  throw new ArgumentOutOfRangeException(message);" );
            fw.Write("}" );
        }

        void WriteFun_CalculateSize(FileWriter fw)
        {
            fw.Write("public int CalculateSize()");
            fw.Write("{");
            fw.Write("  fixed (char* p = m_buff) ");
            fw.Write("  {");
            // Counts the bytes CodedOutputStream.Utf8Encoding needs for the Count used chars,
            // which is not the same as the number of chars.
            fw.Write("    return CodedOutputStream.Utf8Encoding.GetByteCount(p,Count);");
            fw.Write("  }");
            fw.Write("}");
        }

        void WriteFun_WriteTo(FileWriter fw)
        {
            fw.Write("public void WriteTo(CodedOutputStream output)");
            fw.Write("{");
            fw.Write("  fixed (char* p = m_buff) ");
            fw.Write("  {");
            // Only the used prefix is handed to the stream writer; stale chars past Count are not
            // written.
            fw.Write("    output.WriteFixedStructString(p,Count);");
            fw.Write("  }");
            fw.Write("}");
        }

        void WriteFun_ReadFrom(FileWriter fw) 
        {
            fw.Write("public void ReadFrom(CodedInputStream input)");
            fw.Write("{");
            fw.Write("  fixed (char* p = m_buff) ");
            fw.Write("  {");
            // The reader is given BuffSize as the room available in m_buff, and its return value
            // becomes the new Count.
            fw.Write("    Count = input.ReadFixedStructString(p,BuffSize);");
            fw.Write("  }");
            fw.Write("}");
        }
    }
}
