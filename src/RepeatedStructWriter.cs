/*
 * Generates C# source text for an unsafe, fixed-capacity struct that holds one repeated protobuf
 * field. Elements live in a fixed byte buffer that each accessor reinterprets as an array of the
 * element type, and Count tracks how many are in use. Write fills the placeholder table from the
 * field, emits the header and fields, then calls one emitter per member in a fixed order, between
 * Indent and Outdent. Several emitters branch on the field type: bool, bytes, enum and the four
 * integer kinds get packed encoding and value comparison, while strings and messages go element by
 * element through the element's own methods.
 */
using System;
using System.Collections.Generic;

namespace ProtoCSStruct
{
  public class RepeatedStructWriter
  {
    /// <summary>
    /// Placeholder table shared by every emitter. InitVars fills it with Dictionary.Add, which
    /// throws on an existing key, so one instance can run Write for only one field.
    /// </summary>
    Dictionary<string, string> vars = new Dictionary<string, string>();

    void InitVars(ProtoMessageField field)
    {
      // $TypeName$ is the element type and $StructName$ the emitted container; the two must differ
      // or the generated code will not compile. A bytes container holds single bytes.
      vars.Add("$TypeName$", field.FieldType == FieldType.Bytes ? "byte" : field.GetFiledTypeNameInCSharp());
      vars.Add("$StructName$", field.RepeatedFiledTypeNameInCSharp);
      // The counts are written as decimal text, so in the generated struct they become the
      // compile-time constants MaxCount and BuffSize.
      vars.Add("$RepeatedCount$", field.RepeatedCount.ToString());
      vars.Add("$RepeatedFiledBuffSize$", field.RepeatedFiledBuffSize.ToString());
    }

    /// <summary>
    /// The member emitters below each leave the indent level as they found it. That lets this
    /// method close the struct with one Outdent.
    /// </summary>
    public void Write(ProtoMessageField field, FileWriter fw)
    {
      InitVars(field);

      fw.Write(vars, new[] {
        "unsafe public struct $StructName$",
        "{",
      });  
      
      fw.Indent();

      // BuffSize has no modifier, so it is private in the generated struct, while MaxCount is
      // public. Every accessor casts Buffer to $TypeName$*, so pbs[i] stays inside Buffer only
      // while BuffSize covers MaxCount elements.
      fw.Write(vars, new[] {
        "const int BuffSize = $RepeatedFiledBuffSize$;",
        "public const int MaxCount = $RepeatedCount$;",
        "public int Count;",
        "public fixed byte Buffer[BuffSize];",  
      });

      WriteFun_GetCount(fw);
      WriteFun_GetMaxCount(fw);
      WriteFun_Get(fw);
      WriteFun_Contains(field, fw);
      WriteFun_Add(field, fw);
      WriteFun_CopyFrom(field, fw);
      WriteFun_Remove(fw);
      WriteFun_RemoveAt(fw);
      WriteFun_RemoveAll(fw);
      WriteFun_Clear(fw);
      WriteFun_CalculateSize(field, fw);
      WriteFun_WriteTo(field, fw);
      WriteFun_ReadFrom(field, fw);
      WriteFun_ToString(field, fw);

      fw.Outdent();

      fw.Write(new []
      {
        "}",
      });

      fw.Write(new []
      {
        "",
      });


    }

    void WriteFun_GetCount(FileWriter fw)
    {

      fw.Write(new []
      {
        "public int GetCount()",
        "{",
        "  return Count;",
        "}",
      });
    }

    void WriteFun_IsEmpty(FileWriter fw)
    {

      fw.Write(new []
      {
        "public bool IsEmpty()",
        "{",
        "  return Count == 0;",
        "}",
        "",
      });
    }


    void WriteFun_GetMaxCount(FileWriter fw)
    {

      fw.Write(new []
      {
        "public int GetMaxCount()",
        "{",
        "  return MaxCount;",
        "}",
      });
    }


    void WriteFun_Get(FileWriter fw)
    {
      // The bounds check uses Count, not MaxCount, so only slots already in use are reachable. Add
      // relies on this by passing Count++, which raises Count before Get tests the index.
      fw.Write(vars, new[] {
        "public ref $TypeName$ Get(int index)",
        "{",
        "  if (index < 0 || index >= Count)",
        "  {",
        "    string message = string.Format(\"class $StructName$ index{0} count{1}\", index, Count);",
        "    throw new ArgumentOutOfRangeException(message);",
        "  }",       
        "  fixed (byte* pb = Buffer)",
        "  {",
        "    $TypeName$* pbs = ($TypeName$*)pb;",
        "    return ref pbs[index];",        
        "  }",         
        "}",
      });

      fw.Write(vars, new[] {
        "public ref $TypeName$ this[int index]",
        "{",
        "  get",
        "  {",
        "    if (index < 0 || index >= Count)",
        "    {",
        "      string message = string.Format(\"class $StructName$ index{0} count{1}\", index, Count);",
        "      throw new ArgumentOutOfRangeException(message);",
        "    }",        
        "    fixed (byte* pb = Buffer)",
        "    {",
        "      $TypeName$* pbs = ($TypeName$*)pb;",
        "      return ref pbs[index];",        
        "    }",        
        "  }",       
        "}",
      });
    }

    void WriteFun_Contains(ProtoMessageField field, FileWriter fw)
    {
      // Contains is emitted only for these seven kinds, because the template compares elements
      // with ==. For strings and messages no Contains is generated. The scan covers the first
      // Count elements only.
      if (field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Bytes ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64)
      {
        fw.Write(vars, new[] {
          "public bool Contains($TypeName$ item)",
          "{",
          "  fixed (byte* pb = Buffer)",
          "  {",
          "    $TypeName$* pbs = ($TypeName$*)pb;",
          "    for (int i = 0; i < Count; i++)",
          "    {",
          "      if (pbs[i] == item)",
          "      {",
          "        return true;",          
          "      }",
          "    }",          
          "  }",
          "  return false;",
          "}",
        });

        return;
      }
    }

    void WriteFun_Add(ProtoMessageField field, FileWriter fw)
    {
      if (field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Bytes ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64)
      {
        // Both overloads claim the slot with Get(Count++). The post-increment passes the old Count
        // as the index while Count is already one larger, so Get's index < Count check passes.
        // Example: with Count 2 and MaxCount 8, slot 2 is written and Count becomes 3. At Count ==
        // MaxCount the guard throws before Count changes.
        fw.Write(vars, new[] {
          "public void Add(ref $TypeName$ item)",
          "{",          
          "  if (Count >= MaxCount)",
          "  {",
          "    string message = string.Format(\"class $StructName$ count{0}\", Count);",
          "    throw new ArgumentOutOfRangeException(message);",
          "  }",
          "  ref $TypeName$ my = ref Get(Count++);",
          "  my = item;",
          "}",
        });

        fw.Write(vars, new[] {
          "public void Add($TypeName$ item)",
          "{",          
          "  if (Count >= MaxCount)",
          "  {",
          "    string message = string.Format(\"class $StructName$ count{0}\", Count);",
          "    throw new ArgumentOutOfRangeException(message);",
          "  }",
          "  ref $TypeName$ my = ref Get(Count++);",
          "  my = item;",
          "}",
        });

        return;
      }

      // Strings and messages get the same pair of overloads. The by-value form receives a full
      // copy of the element struct, which the generated comment flags.
      fw.Write(vars, new[] {
        "public void Add(ref $TypeName$ item)",
        "{",          
        "  if (Count >= MaxCount)",
        "  {",
        "    string message = string.Format(\"class $StructName$ count{0}\", Count);",
        "    throw new ArgumentOutOfRangeException(message);",
        "  }",
        "  ref $TypeName$ my = ref Get(Count++);",
        "  my = item;",
        "}",
      });

      fw.Write(vars, new[] {
        "//low performance call, not recommend!!!",
        "public void Add($TypeName$ item)",
        "{",
        "  if (Count >= MaxCount)",
        "  {",
        "    string message = string.Format(\"class $StructName$ count{0}\", Count);",
        "    throw new ArgumentOutOfRangeException(message);",
        "  }",
        "  ref $TypeName$ my = ref Get(Count++);",
        "  my = item;",
        "}",
      });

      // Strings also get Add(string), which fills the new slot through the element's SetString.
      if (field.FieldType == FieldType.String)
      {
        fw.Write(vars, new[] {
          "public void Add(string item)",
          "{",          
          "  if (Count >= MaxCount)",
          "  {",
          "    string message = string.Format(\"class $StructName$ count{0}\", Count);",
          "    throw new ArgumentOutOfRangeException(message);",
          "  }",
          "  ref $TypeName$ my = ref Get(Count++);",
          "  my.SetString(item);",
          "}",
        });

        return;
      }
    }

    void WriteFun_CopyFrom(ProtoMessageField field, FileWriter fw)
    {
      // Count is copied first because the indexer rejects any index >= Count. For these kinds each
      // element is a plain value, assigned through the ref indexer.
      if (field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Bytes ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64)
      {    
        fw.Write(vars, new []
        {
          "public void CopyFrom(ref $StructName$ other)",
          "{",
          "  Count = other.Count;",
          "  for(int i = 0; i < Count; i++)",
          "  {",
          "    this[i] = other[i];",
          "  }",
          "}",
        });

        return;
      }

      // Other element types copy through the element's own CopyFrom. For example,
      // FixedStructString16.CopyFrom re-applies SetString.
      fw.Write(vars, new []
      {
        "public void CopyFrom(ref $StructName$ other)",
        "{",
        "  Count = other.Count;",
        "  for(int i = 0; i < Count; i++)",
        "  {",
        "    this[i].CopyFrom(ref other[i]);",
        "  }",
        "}",
      });
    }

    void WriteFun_Remove(FileWriter fw)
    {
      // Remove matches by address, not by value: p == pbs + i holds only when item is a ref into
      // this container's own buffer, such as one returned by Get or the indexer. A separate copy
      // with equal contents removes nothing. On a match the later elements shift down one slot.
      // Example: with Count 3, removing slot 1 sets Count to 2 and copies pbs[2] into pbs[1].
      fw.Write(vars, new []
      {
        "public void Remove(ref $TypeName$ item)",
        "{",
        "  fixed ($TypeName$* p = &item)",
        "  {",
        "    fixed (byte* pb = Buffer)",
        "    {",
        "      $TypeName$* pbs = ($TypeName$*)pb;",
        "      for (int i = 0; i < Count; i++)\n",
        "      {",
        "        if(p == pbs + i)",
        "        {",        
        "          Count--;",          
        "          for(; i < Count; i++ )",
        "          {",
        "            pbs[i] = pbs[i + 1];",
        "          }",
        "          return;",        

        "        }",
        "      }",
        "    }",        
        "  }",
        "}",
      });
    }


    void WriteFun_RemoveAt(FileWriter fw)
    {
      // Count is decremented before the shift, so the loop stops at the new last index and i + 1
      // never passes the old last element. Example: with Count 4 and index 1, Count becomes 3,
      // then pbs[1]=pbs[2] and pbs[2]=pbs[3]. The old last slot keeps its bytes but lies outside
      // Count.
      fw.Write(vars, new []
      {
        "public void RemoveAt(int index)",
        "{",
        "  if (index < 0 || index >= Count)",
        "  {",
        "    string message = string.Format(\"class $StructName$ index{0} count{1}\", index, Count);",
        "    throw new ArgumentOutOfRangeException(message);",
        "  }",   
        "  fixed (byte* pb = Buffer)",
        "  {",
        "    $TypeName$* pbs = ($TypeName$*)pb;",
        "    Count--;",
        "    for (int i = index; i < Count; i++)",
        "    {",
        "      pbs[i] = pbs[i + 1];",
        "    }",
        "    return;",
        "  }",       
        "}",
      });
    }

    void WriteFun_RemoveAll(FileWriter fw)
    {
      // RemoveAll and Clear both only reset Count, so element bytes remain in the buffer. For that
      // reason the message ReadFrom clears each slot before reading into it.
      fw.Write(new []
      {
        "public void RemoveAll()",
        "{",
        "  Count = 0;",
        "}",
      });
    }

    void WriteFun_Clear(FileWriter fw)
    {
      fw.Write(new []
      {
        "public void Clear()",
        "{",
        "  if (Count != 0)",
        "  {",
        "    Count = 0;",
        "  }",
        "}",
      });
    }

    void WriteFun_CalculateSize(ProtoMessageField field, FileWriter fw)
    {
      // The generated CalculateSize returns 0 when the container is empty, and WriteTo writes
      // nothing in the same case. This header is written before Indent, so its body lines carry
      // their own two-space indent.
      fw.Write(new[]
      {
        "public int CalculateSize(uint tag)",
        "{",
        "  if(Count == 0)",
        "  {",
        "    return 0;",
        "  }",
      });

      fw.Indent();

      if (field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Bytes ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64)
      {
        // elementSize is spliced after "datasize += ", so each choice ends with a semicolon. Bytes
        // count one each, since WriteTo emits them with WriteRawByte. The other kinds use the
        // matching WireFormat size function on pbs[i].
        var elementSize = "";

        if (field.FieldType == FieldType.Bool)
        {
          elementSize = "WireFormat.ComputeBoolSize(pbs[i]);";
        }
        if (field.FieldType == FieldType.Bytes)
        {
          elementSize = "1;";
        }
        if (field.FieldType == FieldType.Enum)
        {
          elementSize = "WireFormat.ComputeEnumSize((int)pbs[i]);";
        }
        if (field.FieldType == FieldType.Int32)
        {
          elementSize = "WireFormat.ComputeInt32Size(pbs[i]);";
        }
        if (field.FieldType == FieldType.UInt32)
        {
          elementSize = "WireFormat.ComputeUInt32Size(pbs[i]);";
        }
        if (field.FieldType == FieldType.Int64)
        {
          elementSize = "WireFormat.ComputeInt64Size(pbs[i]);";
        }
        if (field.FieldType == FieldType.UInt64)
        {
          elementSize = "WireFormat.ComputeUInt64Size(pbs[i]);";
        }

        // For these kinds the layout is packed: one tag, one length prefix, then the concatenated
        // values. Example: if two values take 1 and 2 bytes, datasize is 3 and the result is the
        // length-prefix size for 3, plus the tag size, plus 3.
        fw.Write(vars, new[]
        {
        "int datasize = CalculateDataSize();",
        "return WireFormat.ComputeLengthSize(datasize) +",
        "  WireFormat.ComputeTagSize(tag) +",
        "  datasize;",
        });
        // CalculateSize is closed here so that CalculateDataSize can be emitted as a separate
        // sibling method. That is why this branch returns early instead of reaching the shared
        // closing code.
        fw.Outdent();
        fw.Write(new[]
        {
        "}",
        });
        fw.Write(new[]
        {
        "",
        });

        // CalculateDataSize sums only the values, with no tag or length. WriteTo calls it again
        // for the length prefix, so both sizes come from the same sum.
        fw.Write(vars, new[]
        {
            "public int CalculateDataSize()",
            "{",
            "  if(Count == 0)",
            "  {",
            "    return 0;",
            "  }",
            "  int datasize = 0;",
            "  fixed (byte* pb = Buffer)",
            "  {",
            "    $TypeName$* pbs = ($TypeName$*)pb;",
            "    for(int i = 0; i < Count; i++)",
            "    {",
            "      datasize += " + elementSize,
            "    }",
            "  }",
            "  return datasize;",      
            "}",
        });

        return;
      }

      // Strings and messages are not packed: every element pays its own tag, length prefix and
      // body. Example: two elements whose CalculateSize is 2 and 3, with one-byte tags and length
      // prefixes, give 2*1 + (2+1) + (3+1) = 9.
      fw.Write(vars, new[]
      {
        "int size = 0;",
        "size += Count * WireFormat.ComputeTagSize(tag);",
        "fixed (byte* pb = Buffer)",
        "{",
        "  $TypeName$* pbs = ($TypeName$*)pb;",
        "  for(int i = 0; i < Count; i++)",
        "  {",
        "      int length = pbs[i].CalculateSize();",
        "      size += length + WireFormat.ComputeLengthSize(length);",
        "  }",
        "}",
        "return size;",
      });
      fw.Outdent();
      fw.Write(new[]
      {
        "}",
      });

      fw.Write(new[]
      {
        "",
      });
    }

    void WriteFun_WriteTo(ProtoMessageField field, FileWriter fw)
    {
      // For an empty container nothing is written, not even the tag.
      fw.Write(new[]
      {
        "public void WriteTo(CodedOutputStream output, uint tag)",
        "{",
        "  if(Count == 0)",
        "  {",
        "    return;",
        "  }",
      });

      fw.Indent();

      if (field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Bytes ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64)
      {
        var writeElement = "";

        if (field.FieldType == FieldType.Bool)
        {
          writeElement = "output.WriteBool(pbs[i]);";
        }
        if (field.FieldType == FieldType.Bytes)
        {
          writeElement = "output.WriteRawByte(pbs[i]);";
        }
        if (field.FieldType == FieldType.Enum)
        {
          writeElement = "output.WriteEnum((int)pbs[i]);";
        }
        if (field.FieldType == FieldType.Int32)
        {
          writeElement = "output.WriteInt32(pbs[i]);";
        }
        if (field.FieldType == FieldType.UInt32)
        {
          writeElement = "output.WriteUInt32(pbs[i]);";
        }
        if (field.FieldType == FieldType.Int64)
        {
          writeElement = "output.WriteInt64(pbs[i]);";
        }
        if (field.FieldType == FieldType.UInt64)
        {
          writeElement = "output.WriteUInt64(pbs[i]);";
        }

        // The length written is CalculateDataSize, so a reader's pushed limit covers exactly the
        // packed values that follow.
        fw.Write(vars, new[]
        {
          "int datasize = CalculateDataSize();",
          "output.WriteTag(tag);",
          "output.WriteLength(datasize);",
          "fixed (byte* pb = Buffer)",
          "{",
          "  $TypeName$* pbs = ($TypeName$*)pb;",
          "  for(int i = 0; i < Count; i++)",
          "  {",
          "      " + writeElement,
          "  }",
          "}",
        });
      }

      // String elements repeat the tag before each one and write through the element's WriteTo. No
      // length is written by this template.
      if (field.FieldType == FieldType.String)
      {
        fw.Write(vars, new []
        {
          "fixed (byte* pb = Buffer)",
          "{",
          "  $TypeName$* pbs = ($TypeName$*)pb;",
          "  for(int i = 0; i < Count; i++)",
          "  {",
          "      output.WriteTag(tag);",
          "      pbs[i].WriteTo(output);",
          "  }",
          "}",
        });
      }

      // Each message gets its tag, then its own CalculateSize as the length prefix, then its body.
      // The size must be computed first so that the length precedes the body.
      if (field.FieldType == FieldType.Message)
      {
        fw.Write(vars, new []
        {
          "fixed (byte* pb = Buffer)",
          "{",
          "  $TypeName$* pbs = ($TypeName$*)pb;",
          "  for(int i = 0; i < Count; i++)",
          "  {",
          "      output.WriteTag(tag);",  
          "      int datasize = pbs[i].CalculateSize();",
          "      output.WriteLength(datasize);",          
          "      pbs[i].WriteTo(output);",
          "  }",
          "}",
        });
      }

      fw.Outdent();
      fw.Write(new[]
      {
        "}",
      });

      fw.Write(new[]
      {
        "",
      });
    }

    void WriteFun_ReadFrom(ProtoMessageField field, FileWriter fw)
    {
      // The generated ReadFrom appends after the existing Count and never resets it. In the
      // message and string branches the loop body runs before any tag is read, so the first tag
      // must already have been consumed. MaybeConsumeTag then continues only while the next tag
      // equals tag.
      fw.Write(new[]
      {
        "public void ReadFrom(CodedInputStream input, uint tag)",
        "{",
      });

      fw.Indent();

      if (field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Bytes ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64)
      {
        var readElement = "";

        if (field.FieldType == FieldType.Bool)
        {
          readElement = "var value = input.ReadBool();";
        }
        if (field.FieldType == FieldType.Bytes)
        {
          readElement = "var value = input.ReadRawByte();";
        }
        if (field.FieldType == FieldType.Enum)
        {
          readElement = "var value = ($TypeName$)input.ReadEnum();";
        }
        if (field.FieldType == FieldType.Int32)
        {
          readElement = "var value = input.ReadInt32();";
        }
        if (field.FieldType == FieldType.UInt32)
        {
          readElement = "var value = input.ReadUInt32();";
        }
        if (field.FieldType == FieldType.Int64)
        {
          readElement = "var value = input.ReadInt64();";
        }
        if (field.FieldType == FieldType.UInt64)
        {
          readElement = "var value = input.ReadUInt64();";
        }

        // Packed input is one length, then values until the pushed limit is reached. A zero length
        // skips PushLimit entirely. Once Count reaches MaxCount, the next value throws
        // MoreDataAvailable rather than being dropped.
        fw.Write(vars, new[]
        {
          "int length = input.ReadLength();",
          "if(length > 0)",
          "{",
          "  int oldLimit = input.PushLimit(length);",
          "  fixed (byte* pb = Buffer)",
          "  {",
          "    $TypeName$* pbs = ($TypeName$*)pb;",
          "    while(!input.ReachedLimit)",
          "    {",
          "      " + readElement,
          "      if( Count < MaxCount)",
          "      {",
          "        pbs[Count++] = value;",
          "      }",
          "      else",
          "      {",
          "        throw InvalidProtocolBufferException.MoreDataAvailable();",
          "      }",
          "    }",
          "  }",
          "  input.PopLimit(oldLimit);",
          "}",
        });
      }

      if (field.FieldType == FieldType.Message)
      {
        // Each message is length-delimited, and PushLimit bounds the nested read. The slot is
        // cleared first because earlier data may remain there after RemoveAll or Clear. After the
        // nested read the limit must be exactly reached, or TruncatedMessage is thrown. PopLimit
        // restores the outer limit before the next tag is tested.
        fw.Write(vars, new []
        {
          "fixed (byte* pb = Buffer)",
          "{",
          "  $TypeName$* pbs = ($TypeName$*)pb;",
          "  do",
          "  {",
          "    int length = input.ReadLength();",
          "    int oldLimit = input.PushLimit(length);",
          "    if( Count < MaxCount)",
          "    {",
          "      pbs[Count].Clear();", 
          "      pbs[Count].ReadFrom(input);",
          "      Count++;",
          "    }",
          "    else",
          "    {",
          "      throw InvalidProtocolBufferException.MoreDataAvailable();",
          "    }",
          "    input.CheckReadEndOfStreamTag();",
          "    if (!input.ReachedLimit)",
          "    {",
          "      throw InvalidProtocolBufferException.TruncatedMessage();",
          "    }",
          "    input.PopLimit(oldLimit);",
          "  } while (input.MaybeConsumeTag(tag));",
          "}",
        });
      }

      if (field.FieldType == FieldType.String)
      {
        // Strings are read one per tag occurrence through the element's ReadFrom. Unlike the
        // message branch, this template emits no Clear and pushes no limit.
        fw.Write(vars, new []
        {
          "fixed (byte* pb = Buffer)",
          "{",
          "  $TypeName$* pbs = ($TypeName$*)pb;",
          "  do",
          "  {",
          "    if( Count < MaxCount)",
          "    {",
          "      pbs[Count++].ReadFrom(input);",
          "    }",
          "    else",
          "    {",
          "      throw InvalidProtocolBufferException.MoreDataAvailable();",
          "    }",
          "  } while (input.MaybeConsumeTag(tag));",
          "}",
        });
      }

      fw.Outdent();
      fw.Write(new[]
      {
        "}",
      });

      fw.Write(new[]
      {
        "",
      });
    }

    void WriteFun_ToString(ProtoMessageField field, FileWriter fw)
    {
      // Output looks like {1,2,} for scalars, with a comma after every element including the last.
      // Strings give {"a","b",}. Messages give an opening brace and newline, then [0]: and each
      // element's own ToString.
      fw.Write(new[]
      {
        "public override string ToString()",
        "{",
        "  StringBuilder sb = new StringBuilder();",      
      });

      fw.Indent();

      if (field.FieldType == FieldType.Int32 ||
          field.FieldType == FieldType.UInt32 ||
          field.FieldType == FieldType.Int64 ||
          field.FieldType == FieldType.UInt64 ||
          field.FieldType == FieldType.Bool ||
          field.FieldType == FieldType.Enum ||
          field.FieldType == FieldType.Bytes)
      {
        fw.Write(new []
        {
          "sb.Append('{');",
          "for (int i = 0; i < Count; i++)",
          "{",
          "  sb.Append(Get(i).ToString());",
          "  sb.Append(',');",
          "}",
          "sb.Append('}');",
        });
      }
      else if (field.FieldType == FieldType.String)
      {
        fw.Write(new []
        {
          "sb.Append('{');",
          "for (int i = 0; i < Count; i++)",
          "{",
          "  sb.Append('\"');",
          "  sb.Append(Get(i).ToString());",
          "  sb.Append('\"');",
          "  sb.Append(',');",
          "}",
          "sb.Append('}');",
        });
      }
      else if (field.FieldType == FieldType.Message)
      {
        // The template is escaped twice, once for this literal and once for the generated one. As
        // a result, the generated string starts with a brace followed by a newline.
        fw.Write(new []
        {
          "sb.Append(\"{\\n\");",
          "for (int i = 0; i < Count; i++)",
          "{",
          "  sb.Append(\"[\" + i.ToString() + \"]:\");",
          "  sb.Append(Get(i).ToString());",
          "}",
          "sb.Append('}');",
        });
      }

      // For a field type outside the three branches, only the StringBuilder and this return are
      // emitted, so ToString yields an empty string.
      fw.Write(new []
      {
        "return sb.ToString();",
      });

      fw.Outdent();
      fw.Write(new []
      {
        "}",
      });

      fw.Write(new []
      {
        "",
      });
    }
  }
}
