/*
 * Generates C# source text for one parsed protobuf message, either as a struct implementing
 * IStructMessage (Write) or as a class deriving ClassMessage (WriteClassDesc). Write emits the
 * field declarations and then a fixed sequence of methods. Each method is built by walking
 * message.Fields in declaration order and handing each field to a helper for repeated-or-bytes
 * fields or to one for single fields. Tags and tag sizes are computed here with WireFormat and
 * written into the output as numeric literals. All text goes through the one FileWriter, whose
 * Indent and Outdent calls must stay paired so the emitted braces line up.
 */
using System;
using System.Collections.Generic;

namespace ProtoCSStruct
{
    public class MessageWriter
    {
        /// <summary>
        /// Emits one complete struct definition for message: the declaration, a static Parser, the
        /// SizeOf constant, the indented fields and methods, then the closing brace and a blank
        /// line.
        /// </summary>
        public void Write(ProtoMessage message, FileWriter fw)
        {
            string strUnsafe = "";
            // strUnsafe stays empty unless message.Unsafe is set, so an ordinary struct
            // declaration starts directly with "public struct".
            if(message.Unsafe)
            {
                strUnsafe = "unsafe ";
            }
            // For a message named Foo this emits "public struct Foo : IStructMessage<Foo>".
            fw.Write($"{strUnsafe}public struct {message.Name} : IStructMessage<{message.Name}>");
            fw.Write("{");
            fw.Write($"  public static StructMessageParser<{message.Name}> Parser = new StructMessageParser<{message.Name}>();");            
            // SizeOf is computed once at generation time by GetMessageSize and baked in as a
            // constant; the generated StructSizeof simply returns it.
            fw.Write($"  public const int SizeOf = {message.GetMessageSize().ToString()};");
            // The Parser and SizeOf lines carry literal two-space prefixes because they are
            // written before this Indent; everything up to the matching Outdent is indented by the
            // writer instead.
            fw.Indent();
            foreach (var filed in message.Fields)
            {
                // Bytes fields take the repeated path here and in every other struct method, so
                // they are declared with RepeatedFiledTypeNameInCSharp and handled as
                // length-delimited containers.
                if(filed.IsRepeated || filed.FieldType == FieldType.Bytes)
                {
                    WriteRepeatedFiled(filed, fw);
                }
                else
                {
                    WriteFiled(filed, fw);
                }
            }
            // The order of these calls fixes the order in which the methods appear inside the
            // emitted struct.
            WriteFun_StructSizeof(message, fw);
            WriteFun_GetName(message, fw);
            WriteFun_CalculateSize(message, fw);
            WriteFun_Clear(message, fw);
            WriteFun_CopyFrom(message, fw);
            WriteFun_WriteTo(message, fw);
            WriteFun_ReadFrom(message,fw);
            WriteFun_ToString(message, fw);
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }

        /// <summary>
        /// Declares a single field using the C# type name the field reports; for example a type
        /// name "int" and field "Id" give "public int Id;".
        /// </summary>
        private void WriteFiled(ProtoMessageField field, FileWriter fw)
        {            
            var type = field.GetFiledTypeNameInCSharp();                
            string str = string.Format("public {0} {1};", type, field.Name);
            fw.Write(str);          
        }

        /// <summary>
        /// Same as WriteFiled but takes the container type from RepeatedFiledTypeNameInCSharp,
        /// which is used for repeated and bytes fields alike.
        /// </summary>
        private void WriteRepeatedFiled(ProtoMessageField field, FileWriter fw)
        {
            var type = field.RepeatedFiledTypeNameInCSharp;
            string str = string.Format("public {0} {1};", type, field.Name);
            fw.Write(str);
        }        
        private void WriteFun_StructSizeof(ProtoMessage message, FileWriter fw)
        {
            // The blank lines before and after keep the emitted members visually separated; they
            // carry no meaning for the compiler.
            fw.Write("");
            fw.Write("public int StructSizeof()","{",
                $"  return SizeOf;",
                "}");
            fw.Write("");
        }
        private void WriteFun_GetName(ProtoMessage message, FileWriter fw)
        {
            fw.Write("");
            // The message name is embedded as a string literal, so GetName on a generated Foo
            // returns "Foo" without any reflection.
            fw.Write("public string GetName()", "{",
                $"  return \"{message.Name}\";",
                "}");
            fw.Write("");
        }
        private void WriteFun_CalculateSize(ProtoMessage message, FileWriter fw)
        {
            // The header line carries a literal two-space prefix for "int size = 0;", and the
            // Indent that follows makes the per-field lines align with it.
            fw.Write("public int CalculateSize()", "{",
                $"  int size = 0;");
            fw.Indent();
            foreach (var filed in message.Fields)
            {
                if(filed.IsRepeated || filed.FieldType == FieldType.Bytes)
                {
                    WriteFun_CalculateSize_RepeatedFiled(message, filed, fw);
                }
                else
                {
                    WriteFun_CalculateSize_Filed(message, filed, fw);
                }
            }
            fw.Write("return size;");
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }
        /// <summary>
        /// Scalar fields are wrapped in a guard that skips their default value (0 or false), so a
        /// field left at its default adds nothing to the size, just as WriteTo skips writing it.
        /// </summary>
        private void WriteFun_CalculateSize_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            string if_line = "if (" + field.Name;
            string size_content = ""; 
            if (field.FieldType == FieldType.Int32)
            {
                if_line += " != 0)";
                size_content = $"WireFormat.ComputeInt32Size({field.Name});";
            }
            if (field.FieldType == FieldType.UInt32)
            {
                if_line += " != 0)";
                size_content = $"WireFormat.ComputeUInt32Size({field.Name});";
            }
            if (field.FieldType == FieldType.Int64)
            {
                if_line += " != 0)";
                size_content = $"WireFormat.ComputeInt64Size({field.Name});";
            }
            if (field.FieldType == FieldType.UInt64)
            {
                if_line += " != 0)";
                size_content = $"WireFormat.ComputeUInt64Size({field.Name});";
            }
            if (field.FieldType == FieldType.Bool)
            {
                if_line += " != false)";
                size_content = $"WireFormat.ComputeBoolSize({field.Name});";
            }
            if (field.FieldType == FieldType.Enum)
            {
                if_line += " != 0)";
                size_content = $"WireFormat.ComputeEnumSize((int){field.Name});";
            }
            // tagsize is the byte count of this field's encoded tag, worked out now and written
            // into the output as a literal instead of being recomputed at run time.
            int tagsize = WireFormat.ComputeTagSize(
                WireFormat.MakeTag(field.Number, field.FieldType));

            // String and message fields are length-delimited, so their cost is tag bytes plus the
            // length prefix plus the payload; with tagsize 1 a string emits "size += 1 + length +
            // WireFormat.ComputeLengthSize(length);".
            if (field.FieldType == FieldType.String)
            {
                if_line += ".Length != 0)";                
                fw.Write(if_line, "{",
                    $"  int length = {field.Name}.CalculateSize();",
                    $"  size += {tagsize.ToString()} + length + WireFormat.ComputeLengthSize(length);",                    
                    "}");
            }            
            else if (field.FieldType == FieldType.Message)
            {
                // A nested message is skipped when its own CalculateSize is 0, so a sub-message
                // whose fields all hold defaults is not counted, and WriteTo skips it by the same
                // test.
                if_line += ".CalculateSize() != 0)";
                fw.Write(if_line, "{",
                    $"  int length = {field.Name}.CalculateSize();",
                    $"  size += {tagsize.ToString()} + length + WireFormat.ComputeLengthSize(length);",
                    "}");
            }
            else
            {                                
                // Scalar case; an Int32 field Id with tagsize 1 emits "if (Id != 0) { size += 1 +
                // WireFormat.ComputeInt32Size(Id); }".
                fw.Write(if_line, "{",
                   $"  size += {tagsize.ToString()} + " + size_content,
                    "}");
            }
        }
        /// <summary>
        /// Repeated and bytes fields delegate to the container's own CalculateSize, handing it the
        /// tag so the container can count tag bytes itself; empty containers (GetCount() == 0) add
        /// nothing.
        /// </summary>
        private void WriteFun_CalculateSize_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            // The tag always uses the LengthDelimited wire type, whatever the element type, and
            // appears in the emitted call as a numeric literal.
            uint tag = WireFormat.MakeTag(field.Number, WireFormat.WireType.LengthDelimited);
            string if_line = "if (" + field.Name;
            string size_content = "";
            if_line += ".GetCount() != 0)";
            size_content = $"{field.Name}.CalculateSize({tag.ToString()});";
            fw.Write(if_line, "{",
                $"  size += " + size_content,
                "}");
        }
        private void WriteFun_IsEmpty(ProtoMessage message, FileWriter fw)
        {
            // The emitted IsEmpty treats a message as empty exactly when it would serialize to
            // zero bytes, so a message holding only default values counts as empty.
            fw.Write("public bool IsEmpty()", "{",
                $"  return CalculateSize() == 0;",
                "}");
            fw.Write("");
        }
        private void WriteFun_Clear(ProtoMessage message, FileWriter fw)
        {
            // Clear resets every field in declaration order; the Indent places the per-field lines
            // inside the emitted braces.
            fw.Write("public void Clear()","{");
            fw.Indent();
            foreach (var filed in message.Fields)
            {
                if (filed.IsRepeated || filed.FieldType == FieldType.Bytes)
                {
                    WriteFun_Clear_RepeatedFiled(message, filed, fw);
                }
                else
                {
                    WriteFun_Clear_Filed(message, filed, fw);
                }
            }
            fw.Write("");
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }
        /// <summary>
        /// Scalars are reset inside the same non-default guard used elsewhere, so a field already
        /// at 0 or false is not reassigned.
        /// </summary>
        private void WriteFun_Clear_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            string if_line = "if (" + field.Name;
            string content = "";
            if (field.FieldType == FieldType.Int32)
            {
                if_line += " != 0)";
                content = $"{field.Name} = 0;";
            }
            if (field.FieldType == FieldType.UInt32)
            {
                if_line += " != 0)";
                content = $"{field.Name} = 0;";
            }
            if (field.FieldType == FieldType.Int64)
            {
                if_line += " != 0)";
                content = $"{field.Name} = 0;";
            }
            if (field.FieldType == FieldType.UInt64)
            {
                if_line += " != 0)";
                content = $"{field.Name} = 0;";
            }
            if (field.FieldType == FieldType.Bool)
            {
                if_line += " != false)";
                content = $"{field.Name} = false;";
            }
            if (field.FieldType == FieldType.Enum)
            {
                if_line += " != 0)";
                content = $"{field.Name} = 0;";
            }
            // Message and string fields call their own Clear unconditionally and return early, so
            // the guarded block below is emitted only for scalars.
            if(field.FieldType == FieldType.Message || field.FieldType == FieldType.String)
            {
                content = $"{field.Name}.Clear();";
                fw.Write(content);
                return;
            }
            
            fw.Write(if_line, "{",
                $"  {content}",               
                "}");
        }
        private void WriteFun_Clear_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            // Repeated and bytes containers reset themselves through their own Clear.
            fw.Write($"{field.Name}.Clear();");
        }
        private void WriteFun_CopyFrom(ProtoMessage message, FileWriter fw)
        {
            // other is passed by ref so the generated CopyFrom reads the source struct in place
            // rather than through a copy of the argument.
            fw.Write($"public void CopyFrom(ref {message.Name} other)", "{");
            fw.Indent();
            foreach (var filed in message.Fields)
            {
                if (filed.IsRepeated || filed.FieldType == FieldType.Bytes)
                {
                    WriteFun_CopyFrom_RepeatedFiled(message, filed, fw);
                }
                else
                {
                    WriteFun_CopyFrom_Filed(message, filed, fw);
                }
            }
            fw.Write("");
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }

        /// <summary>
        /// The six scalar types become plain assignments such as "Id = other.Id;", while string and
        /// message fields delegate to their own CopyFrom(ref ...); a field type matching none of
        /// these emits nothing.
        /// </summary>
        private void WriteFun_CopyFrom_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {          
            if (field.FieldType == FieldType.Int32)
            {
                fw.Write(field.Name + " = other." + field.Name + ";");
            }
            if (field.FieldType == FieldType.UInt32)
            {
                fw.Write(field.Name + " = other." + field.Name + ";");
            }
            if (field.FieldType == FieldType.Int64)
            {               
                fw.Write(field.Name + " = other." + field.Name + ";");
            }
            if (field.FieldType == FieldType.UInt64)
            {
                fw.Write(field.Name + " = other." + field.Name + ";");
            }
            if (field.FieldType == FieldType.Bool)
            {
                fw.Write(field.Name + " = other." + field.Name + ";");
            }
            if (field.FieldType == FieldType.Enum)
            {
                fw.Write(field.Name + " = other." + field.Name + ";");
            }
            if (field.FieldType == FieldType.String)
            {
                fw.Write($"{field.Name}.CopyFrom(ref other.{field.Name});");
            }
            else if (field.FieldType == FieldType.Message)
            {
                fw.Write($"{field.Name}.CopyFrom(ref other.{field.Name});");
            }
        }

        private void WriteFun_CopyFrom_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            // Containers copy through their own CopyFrom(ref ...), mirroring the string and
            // message case.
            fw.Write($"{field.Name}.CopyFrom(ref other.{field.Name});");
        }

        private void WriteFun_WriteTo(ProtoMessage message, FileWriter fw)
        {
            // The generated WriteTo writes fields in declaration order, each through the single or
            // repeated helper chosen by the same test as in CalculateSize.
            fw.Write("public void WriteTo(CodedOutputStream output)", "{");
            fw.Indent();
            foreach (var field in message.Fields)
            {
                if (field.IsRepeated || field.FieldType == FieldType.Bytes)
                {
                    WriteFun_WriteTo_RepeatedFiled(message, field, fw);
                }
                else
                {
                    WriteFun_WriteTo_Filed(message, field, fw);
                }
            }
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }
        /// <summary>
        /// The guards here match those in WriteFun_CalculateSize_Filed, so the bytes written agree
        /// with the size computed for the same message.
        /// </summary>
        private void WriteFun_WriteTo_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            string if_line = "if (" + field.Name;
            string content = "";
            if (field.FieldType == FieldType.Int32)
            {
                if_line += " != 0)";
                content = $"output.WriteInt32({field.Name});";
            }
            if (field.FieldType == FieldType.UInt32)
            {
                if_line += " != 0)";
                content = $"output.WriteUInt32({field.Name});";
            }
            if (field.FieldType == FieldType.Int64)
            {
                if_line += " != 0)";
                content = $"output.WriteInt64({field.Name});";
            }
            if (field.FieldType == FieldType.UInt64)
            {
                if_line += " != 0)";
                content = $"output.WriteUInt64({field.Name});";
            }
            if (field.FieldType == FieldType.Bool)
            {
                if_line += " != false)";
                content = $"output.WriteBool({field.Name});";
            }
            if (field.FieldType == FieldType.Enum)
            {
                if_line += " != 0)";
                // Enums are written through their int value, so the enum's underlying numbers are
                // what reach the wire.
                content = $"output.WriteEnum((int){field.Name});";
            }
            if (field.FieldType == FieldType.String)
            {
                if_line += ".Length != 0)";
                content = $"{field.Name}.WriteTo(output);";
            }

            // The tag pairs the field number with the wire type implied by the field type and is
            // emitted as a literal in "output.WriteTag(...)".
            uint fieldTag = WireFormat.MakeTag(field.Number, field.FieldType);

            // A nested message is written as tag, then its CalculateSize as the length prefix,
            // then its own WriteTo output; the emitted code calls CalculateSize once for the guard
            // and again for the length.
            if (field.FieldType == FieldType.Message)
            {
                if_line += ".CalculateSize() != 0)";
                content = $"{field.Name}.WriteTo(output);";
                fw.Write(if_line, "{",
                    $"  output.WriteTag({fieldTag.ToString()});",
                    $"  int length = {field.Name}.CalculateSize();",
                    $"  output.WriteLength(length);",
                     $"  " + content,
                    "}");
            }
            else
            {
                fw.Write(if_line, "{",
                    $"  output.WriteTag({fieldTag.ToString()});",
                     $"  " + content,
                    "}");
            }

        }
        /// <summary>
        /// The container receives the LengthDelimited tag and writes it itself, so no WriteTag line
        /// is emitted here; empty containers write nothing.
        /// </summary>
        private void WriteFun_WriteTo_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            uint tag = WireFormat.MakeTag(field.Number, WireFormat.WireType.LengthDelimited);
            string if_line = "if (" + field.Name;

            string content = "";
            if_line += ".GetCount() != 0)";
            content = $"{field.Name}.WriteTo(output," + tag.ToString() + ");";
            fw.Write(if_line, "{",
                $"  " + content,
                "}");
        }

        private void WriteFun_ReadFrom(ProtoMessage message, FileWriter fw)
        {
            // The emitted loop reads tags until ReadTag returns 0, and the switch's default case
            // skips any tag that matches no field, so unknown fields are passed over rather than
            // rejected.
            fw.Write("public void ReadFrom(CodedInputStream input)","{",
                     "  uint tag;",
                     "  while ((tag = input.ReadTag()) != 0)",
                     "  {",
                     "    switch(tag)",
                     "    {",
                     "      default:",
                     "        input.SkipLastField();",
                     "        break;");
            // Three Indents match the nesting of method body, while loop and switch, so the case
            // blocks line up with the literal "default:" above.
            fw.Indent();
            fw.Indent();
            fw.Indent();
            foreach (var filed in message.Fields)
            {
                if (filed.IsRepeated || filed.FieldType == FieldType.Bytes)
                {
                    WriteFun_ReadFrom_RepeatedFiled(message, filed, fw);
                }
                else
                {
                    WriteFun_ReadFrom_Filed(message, filed, fw);
                }
            }
            // Each Outdent is followed by a closing brace, closing switch, while loop and method
            // in that order.
            fw.Outdent();
            fw.Write("}");
            fw.Outdent();
            fw.Write("}");
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }
        /// <summary>
        /// Each field becomes one case keyed on its full tag, wire type included, so a field that
        /// arrives with an unexpected wire type matches no case and falls to the default skip.
        /// </summary>
        private void WriteFun_ReadFrom_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            string content = "";
            if (field.FieldType == FieldType.Int32)
            {
                content = $"{field.Name} = input.ReadInt32();";
            }
            if (field.FieldType == FieldType.UInt32)
            {
                content = $"{field.Name} = input.ReadUInt32();";
            }
            if (field.FieldType == FieldType.Int64)
            {
                content = $"{field.Name} = input.ReadInt64();";
            }
            if (field.FieldType == FieldType.UInt64)
            {
                content = $"{field.Name} = input.ReadUInt64();";
            }
            if (field.FieldType == FieldType.Bool)
            {
                content = $"{field.Name} = input.ReadBool();";
            }
            if (field.FieldType == FieldType.Enum)
            {
                // Enums are read as an int and cast to the field's declared type name.
                content = $"{field.Name} = ({field.TypeName})input.ReadEnum();";
            }

            if(field.FieldType == FieldType.String || field.FieldType == FieldType.Bytes)
            {
                content = $"{field.Name}.ReadFrom(input);";
            }

            uint tag = WireFormat.MakeTag(field.Number, field.FieldType);
            // A nested message reads its length and pushes it as a limit so the nested ReadFrom
            // stops at the sub-message's end. If the nested loop stopped before reaching that
            // limit, the emitted code throws TruncatedMessage; PopLimit then restores the outer
            // limit for the remaining fields.
            if (field.FieldType == FieldType.Message)
            {
                fw.Write($"case {tag.ToString()}:", "{",
                    "  int length = input.ReadLength();",
                    "  int oldLimit = input.PushLimit(length);",
                    $"  " + field.Name + ".ReadFrom(input); ",
                    "  input.CheckReadEndOfStreamTag();",
                    "  if (!input.ReachedLimit)",
                    "  {",
                    "    throw InvalidProtocolBufferException.TruncatedMessage();",
                    "  }",
                    "  input.PopLimit(oldLimit);",
                    "  break;",
                    "}");
            }
            else if (field.FieldType == FieldType.String)
            {
                // String reads are wrapped so any exception is rethrown as
                // InvalidProtocolBufferException naming the field, e.g. "proto message string
                // field [Foo.Name] parse error, " followed by the original message.
                fw.Write($"case {tag.ToString()}:", "{",
                    "  try",
                    "  {",
                    "    " + content,
                    "  }",
                    "  catch(Exception e)",
                    "  {",
                    "    string message = \"proto message string field [" + message.Name+ "." + field.Name + "] parse error, \" + e.Message;",
                    "    throw new InvalidProtocolBufferException(message);",
                    "  }",                   
                    "  break;",
                    "}");
            }
            else
            {
                fw.Write($"case {tag.ToString()}:", "{",
                     "  " + content,
                    "  break;",
                    "}");
            }
        }

        private void WriteFun_ReadFrom_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            // Repeated and bytes fields are matched only on the LengthDelimited tag, and the
            // container's ReadFrom is given that tag.
            uint tag = WireFormat.MakeTag(field.Number, WireFormat.WireType.LengthDelimited);
            string content = $"{field.Name}.ReadFrom(input, {tag.ToString()});";
            // Repeated strings get the same try/catch wrapper as single strings so a parse failure
            // names the message and field.
            if(field.FieldType == FieldType.String)
            {
                fw.Write($"case {tag.ToString()}:", "{",                    
                    "  try",
                    "  {",
                    "    " + content,
                    "  }",
                    "  catch(Exception e)",
                    "  {",
                    "    string message = \"proto message string field [" + message.Name + "." + field.Name + "] parse error, \" + e.Message;",
                    "    throw new InvalidProtocolBufferException(message);",
                    "  }",
                    "  break;",
                    "}");
            }
            else
            {
                fw.Write($"case {tag.ToString()}:", "{",                    
                    "  " + content,
                    "  break;",
                    "}");
            }
        }

        private void WriteFun_ToString(ProtoMessage message, FileWriter fw)
        {
            // A message with no fields gets a ToString that prints just "{ }".
            if (message.Fields.Count == 0)
            {
                fw.Write("public override string ToString()", "{",
                    "  MessageFormat format = new MessageFormat();",
                    "  format.WriteLine(\"{ }\");",
                    "  return format.ToString();",
                       "}");
                fw.Write("");
                return;
            }

            // MessageFormat builds the text line by line; the opening brace is written first and
            // the output indented before the field lines.
            fw.Write("public override string ToString()", "{",
                "  MessageFormat format = new MessageFormat();",
                "  format.WriteLine(\"{\");",
                "  format.Indent();");
            fw.Indent();
            
            for (int i = 0; i < message.Fields.Count; ++i)
            {
                var field = message.Fields[i];
                // islastField tells each helper whether to end its line with "," or with " }",
                // which closes the brace opened above.
                bool islastField = (i == message.Fields.Count - 1);
                if (field.IsRepeated || field.FieldType == FieldType.Bytes)
                {
                    WriteFun_ToString_RepeatedFiled(message, field, fw, islastField);
                }
                else
                {
                    WriteFun_ToString_Filed(message, field, fw, islastField);
                }
            }
            fw.Write("format.Outdent();");
            fw.Write("return format.ToString();");
            fw.Outdent();

            fw.Write("}");
            fw.Write("");
        }

        private void WriteFun_ToString_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw, bool islastField)
        {
            
            if (field.FieldType == FieldType.Int32)
            {
                // For an Int32 field Id that isn't last this emits format.WriteLine("Id : " +
                // Id.ToString() + ","); the last field ends with " }" instead.
                string writestr = ",";
                if(islastField) writestr = " }";

                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
            }
            if (field.FieldType == FieldType.UInt32)
            {
                string writestr = ",";
                if (islastField) writestr = " }";

                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
            }
            if (field.FieldType == FieldType.Int64)
            {
                string writestr = ",";
                if (islastField) writestr = " }";

                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
            }
            if (field.FieldType == FieldType.UInt64)
            {
                string writestr = ",";
                if (islastField) writestr = " }";

                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
            }
            if (field.FieldType == FieldType.Bool)
            {
                string writestr = ",";
                if (islastField) writestr = " }";

                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
            }
            if (field.FieldType == FieldType.Enum)
            {
                string writestr = ",";
                if (islastField) writestr = " }";

                // Enums print both the name and the number, e.g. "Kind : " + Kind.ToString() + "("
                // + ((int)Kind).ToString() + ")" followed by the separator.
                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"(\"+((int){field.Name}).ToString() + \")"+ writestr + "\");");
            }

            if(field.FieldType == FieldType.String)
            {
                string writestr = ",";
                if (islastField) writestr = " }";

                // String values are wrapped in escaped quotes in the emitted code, so the printed
                // line reads Name : "abc", with the quotes visible.
                fw.Write($"format.WriteLine(\"{field.Name} : \\\"\" + {field.Name}.ToString() + \"\\\"{writestr}\");");
            }
            else if(field.FieldType == FieldType.Message)
            {
                // Message fields get no trailing separator; the last one closes the brace after it.
                string writestr = "";
                if (islastField) writestr = " }";
                fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
            }
        }

        private void WriteFun_ToString_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw, bool islastField)
        {
            // Containers print through their own ToString with the same separator rule as scalar
            // fields.
            string writestr = ",";
            if (islastField) writestr = " }";
            fw.Write($"format.WriteLine(\"{field.Name} : \" + {field.Name}.ToString() + \"{writestr}\");");
        }

        /// <summary>
        /// Emits a class form of message deriving ClassMessage. Strings use the C# string type,
        /// repeated fields become List&lt;T&gt; initialized empty, message fields are created with
        /// new, and other fields are declared with no initializer. When
        /// InputParams.ClassNeedAttribute is set, each field is tagged with its proto field number.
        /// </summary>
        public void WriteClassDesc(ProtoMessage message, FileWriter fw)
        {
            fw.Write($"public class {message.Name} : ClassMessage");
            fw.Write("{");
            fw.Indent();
            foreach(var field in message.Fields)
            {
                // Unlike the struct path, string is declared as the plain C# string type rather
                // than the name GetFiledTypeNameInCSharp gives.
                var type = field.FieldType == FieldType.String ? "string" : field.GetFiledTypeNameInCSharp();

                if(InputParams.ClassNeedAttribute)
                {
                    fw.Write($"[BinarySerialize.BinSerializeMember({field.Number.ToString()})]");
                }               
                // Only IsRepeated selects a List here; bytes fields are not routed to the repeated
                // path in the class form.
                if (field.IsRepeated)
                {                    
                    string str = string.Format("public List<{0}> {1} = new List<{0}>();", type, field.Name);
                    fw.Write(str);
                }
                else if(field.FieldType == FieldType.Message)
                {
                    string str = string.Format("public {0} {1} = new {0}();", type, field.Name);
                    fw.Write(str);
                }
                else
                {
                    string str = string.Format("public {0} {1};", type, field.Name);
                    fw.Write(str);
                }
            }
            WriteClassFun_WriteTo(message, fw);
            WriteClassFun_ReadFrom(message, fw);
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }

        private void WriteClassFun_WriteTo(ProtoMessage message, FileWriter fw)
        {
            // The class WriteTo targets a MemoryStream; only IsRepeated selects the repeated
            // helper, so bytes fields take the single-field path.
            fw.Write("public override void WriteTo(MemoryStream output)", "{");
            fw.Indent();
            foreach (var field in message.Fields)
            {
                if (field.IsRepeated)
                {
                    WriteClassFun_WriteTo_RepeatedFiled(message, field, fw);
                }
                else
                {
                    WriteClassFun_WriteTo_Filed(message, field, fw);
                }
            }
            fw.Outdent();
            fw.Write("}");
            fw.Write("");
        }
        private void WriteClassFun_WriteTo_RepeatedFiled(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            // The list tag always uses the LengthDelimited wire type.
            uint tag = WireFormat.MakeTag(field.Number, WireFormat.WireType.LengthDelimited);
            string writestr = $"WriteTo_UInt32(output, {tag});";

            fw.Write("\n");
            if (field.FieldType == FieldType.Message || field.FieldType == FieldType.String)
            {
                // Repeated messages and strings write a tag and a value per item, one record per
                // element.
                fw.Write("//List<" + field.TypeName + "> Begin");
                fw.Write("foreach (var item in " + field.Name + ")","{");
                fw.Indent();
                fw.Write(writestr);
                fw.Write(WriteTo_Filed(field, "output", "item"));
                fw.Outdent();
                fw.Write("}");
                fw.Write("//List<" + field.TypeName + "> End");
            }
            else
            {
                // Scalar lists are written packed: one tag, then the byte length of all items,
                // then the items themselves.
                fw.Write("//List<" + field.GetFiledTypeNameInCSharp() + "> Begin");

                fw.Write(writestr);

                // Names carry the field number so several packed lists in the same method don't
                // clash; field 3 gives msField3 and length3.
                string msVarName = "msField" + field.Number.ToString();
                fw.Write("var " + msVarName + " = Helper.GetMemoryStream();");
                // The stream comes from Helper.GetMemoryStream and is truncated to zero first, so
                // leftover content never leaks into this field's bytes.
                fw.Write(msVarName + ".SetLength(0);");
                fw.Write("foreach (var item in " + field.Name + ")", "{");
                fw.Indent();
                fw.Write(WriteTo_Filed(field, msVarName, "item"));
                fw.Outdent();
                fw.Write("}");

                string lengthvarname = "length" + field.Number.ToString();
                // The length written is the number of bytes the items occupy in the scratch
                // stream, not the item count.
                fw.Write($"uint {lengthvarname} = (uint){msVarName}.Length;");
                fw.Write("ProtocolParser.WriteUInt32(output, " + lengthvarname + ");");

                fw.Write(msVarName + ".WriteTo(output);");
                // The scratch stream is handed back with RecycleMemoryStream only after its
                // contents are copied into output.
                fw.Write("Helper.RecycleMemoryStream(ref " + msVarName + ");");

                fw.Write("//List<" + field.GetFiledTypeNameInCSharp() + "> End");
            }            
        }

        private void WriteClassFun_WriteTo_Filed(ProtoMessage message, ProtoMessageField field, FileWriter fw)
        {
            // Here the tag carries the wire type of the field's own type and is written just
            // before the value.
            uint tag = WireFormat.MakeTag(field.Number, field.FieldType);
            string writestr = $"WriteTo_UInt32(output, {tag});";

            // A null string or bytes writes neither tag nor value. Other field types are always
            // written, including default values, unlike the struct WriteTo.
            if (field.FieldType == FieldType.String || field.FieldType == FieldType.Bytes)
            {
                fw.Write($"if(" + field.Name + " != null)","{");
                fw.Indent();
                fw.Write(writestr);
                fw.Write(WriteTo_Filed(field));
                fw.Outdent();
                fw.Write("}");
                return;
            }
            else
            {
                fw.Write("\n");
                fw.Write(writestr);
            }
            fw.Write(WriteTo_Filed(field));

        }
        /// <summary>
        /// Writes value, the field itself unless another expression such as a list item is given.
        /// Bytes write their length and data, as a string does.
        /// </summary>
        private string WriteTo_Filed(ProtoMessageField field, string streamOutput = "output", string value = null)
        {
            // With no value given, the expression written is the field itself, e.g. Id; callers
            // writing list items pass "item".
            value = value ?? field.Name;
            string writestr = "";
            if (field.FieldType == FieldType.Int32)
            {
                writestr = $"WriteTo_Int32({streamOutput}, {value});";
            }
            if (field.FieldType == FieldType.UInt32)
            {
                writestr = $"WriteTo_UInt32({streamOutput}, {value});";
            }
            if (field.FieldType == FieldType.Int64)
            {
                writestr = $"WriteTo_Int64({streamOutput}, {value});";
            }
            if (field.FieldType == FieldType.UInt64)
            {
                writestr = $"WriteTo_UInt64({streamOutput}, {value});";
            }
            if (field.FieldType == FieldType.Bool)
            {
                writestr = $"WriteTo_Bool({streamOutput}, {value});";
            }
            if (field.FieldType == FieldType.Enum)
            {
                // Enums are written as their int value.
                writestr = $"WriteTo_Enum({streamOutput}, (int){value});";
            }
            if(field.FieldType == FieldType.String)
            {
                writestr = $"WriteTo_String({streamOutput}, {value});";
            }

            if (field.FieldType == FieldType.Bytes)
            {
                // Bytes emit two statements on one line: the length as a UInt32, then the raw
                // array written in full.
                writestr = $"ProtocolParser.WriteUInt32({streamOutput}, (uint){value}.Length); {streamOutput}.Write({value}, 0, {value}.Length);";
            }

            if (field.FieldType == FieldType.Message)
            {
                writestr = $"WriteTo_Message({streamOutput}, {value});";
            }
            return writestr;
        }

        private void WriteClassFun_ReadFrom(ProtoMessage message,FileWriter fw)
        {
            fw.Write($"public override void ReadFrom(MemoryStream stream)",
                "{",
                "  //TODO",
                "}");
        }
    }
}
