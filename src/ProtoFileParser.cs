/*
 * Turns one proto3 schema file into a ProtoDescriptor, line by line. Parse sends each source line
 * through comment stripping and tab replacement. GetComplexLineInfo splits the line at a brace
 * into a declaration and a Begin or End marker, and GetSimpleLineInfo tokenizes the declaration.
 * ProcessOneLineInfo then builds enums and messages, using currentEnum and currentMessage to track
 * the one open block. After reading, the descriptor is registered in the shared
 * ProtoDescriptorAll, field types are resolved, message sizes are computed, and an optional list
 * file picks the messages that need class descriptions.
 */
namespace ProtoCSStruct
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class ProtoFileParser
    {
        /// <summary>
        /// The descriptor built by this instance; every Parse call fills and registers this same
        /// object.
        /// </summary>
        ProtoDescriptor pd;
        /// <summary>
        /// The enum whose body is being read, or null outside an enum. At most one of currentEnum
        /// and currentMessage is non-null, because opening either while one is open throws.
        /// </summary>
        ProtoEnum currentEnum;
        ProtoMessage currentMessage;

        public ProtoFileParser()
        {
            this.pd = new ProtoDescriptor();
        }

        /// <summary>
        /// outpath, outfile, enumOutFile and classOutFile are only stored on the descriptor here.
        /// genClassCfg names the class-description list file, and when it is null or empty it also
        /// cuts the schema off at the marker line.
        /// </summary>
        public ProtoDescriptor Parse(string file, string nameSpace, string outpath, string outfile, string enumOutFile, string classOutFile, string genClassCfg)
        {
            Console.WriteLine("begin parse proto file {0}", file);
            pd.NameSpace = nameSpace;
            pd.OutPutPath = outpath;
            pd.OutPutFile = outfile;
            pd.EnumOutPutFile = enumOutFile;
            pd.ClassOutPutFile = classOutFile;
            pd.ProtoFile = file;
            string[] lines = File.ReadAllLines(file);
            bool nameNeedUpper = true;
            for(int i = 0; i < lines.Length; i++)
            {
                // Without a genClassCfg path, reading stops at the exact marker line, so every
                // later line is ignored.
                if(string.IsNullOrEmpty(genClassCfg) == true && string.Equals(lines[i], "//**battle begin**//") == true)
                {
                    break;
                }
                // With a genClassCfg path, the marker line and every later line keep field names
                // as written instead of capitalizing their first letter.
                if(string.Equals(lines[i], "//**battle begin**//") == true)
                {
                    nameNeedUpper = false;
                }
                // Line numbers passed on are 1-based, for error messages.
                ParseLine(i + 1, lines[i], nameNeedUpper);
            }
            // The descriptor is registered before type resolution, which looks names up through
            // the shared ProtoDescriptorAll instance.
            Singleton<ProtoDescriptorAll>.Instance.AllProtoDescriptor.Add(pd);
            ProccessOnReadEnd();
            // Runs last because it looks names up in MessagesMap, which ProccessOnReadEnd fills.
            ParseGenClassDescCfg(genClassCfg);
            return pd;
        }

        /// <summary>
        /// One source line can yield two entries: 'message Foo {' gives a Message entry followed by
        /// a Begin entry. Blank or comment-only lines yield none.
        /// </summary>
        void ParseLine(int lineNum, string lineContent, bool nameNeedUpper)
        {
            lineContent = DeleteComment(lineContent);
            lineContent = Escape(lineContent);
            if (string.IsNullOrEmpty(lineContent) == true)
            {
                return;
            }
            List<ProtoFileLine> infoList = GetComplexLineInfo(lineNum, lineContent);
            foreach(var one in infoList)
            {
                ProcessOneLineInfo(one, nameNeedUpper);
            }
        }

        /// <summary>
        /// Works as a small state machine over currentEnum and currentMessage. Package, Option,
        /// Import and Begin entries fall through with no effect, as do field lines outside any
        /// block; Begin is implied by the Enum or Message entry before it.
        /// </summary>
        void ProcessOneLineInfo(ProtoFileLine lineInfo, bool nameNeedUpper)
        {
            if(lineInfo.LineType == LineType.Syntax)
            {
                // Example: 'syntax = "proto3";' arrives as the fields [syntax, "proto3"], so the
                // quoted token still contains proto3.
                if(lineInfo.Fields[1].Contains("proto3") == false)
                {
                    ExceptionUtils.Throw("protocsstruct onlysupport proto3 syntax, at line {0}", lineInfo.LineNum);
                }
                return;
            }

            if(lineInfo.LineType == LineType.Enum)
            {
                // Blocks cannot nest, so an enum or message inside another block is rejected
                // rather than parsed.
                if(this.currentEnum != null)
                {
                    ExceptionUtils.Throw("start enum {0} at line {1}, but last enum not end", lineInfo.Fields[1], lineInfo.LineNum);
                }
                if (this.currentMessage != null)
                {
                    ExceptionUtils.Throw("start enum {0} at line {1}, but last message not end", lineInfo.Fields[1], lineInfo.LineNum);
                }
                this.currentEnum = new ProtoEnum();
                this.currentEnum.Name = lineInfo.Fields[1];
                return;
            }

            if(lineInfo.LineType == LineType.Message)
            {
                if (this.currentEnum != null)
                {
                    ExceptionUtils.Throw("start message {0} at line {1}, but last enum not end", lineInfo.Fields[1], lineInfo.LineNum);
                }
                if (this.currentMessage != null)
                {
                    ExceptionUtils.Throw("start message {0} at line {1}, but last message not end", lineInfo.Fields[1], lineInfo.LineNum);
                }
                this.currentMessage = new ProtoMessage();
                this.currentMessage.Name = lineInfo.Fields[1];
                return;
            }

            if(lineInfo.LineType == LineType.FiledContent)
            {
                if(this.currentEnum != null)
                {
                    // Enum value lines tokenize to [name, number]. For example, 'COLOR_RED = 1'
                    // gives the name COLOR_RED and the number 1; Int32.Parse throws on a
                    // non-numeric value.
                    ProtoEnumValue ev = new ProtoEnumValue();
                    ev.OriginalName = lineInfo.Fields[0];
                    ev.Number = Int32.Parse(lineInfo.Fields[1]);
                    FormatEnumValueName(this.currentEnum.Name, ev);
                    this.currentEnum.Values.Add(ev);

                    return;
                }

                if(this.currentMessage != null)
                {
                    ProtoMessageField pmf = new ProtoMessageField();
                    // Trace for 'repeated int32 ids = 3 [repeatedcount = 16]': the fields are
                    // [repeated, int32, ids, 3, repeatedcount, 16]. pos skips the label, then
                    // reads the type int32 at 1, the name ids at 2 and the number 3 at 3.
                    pmf.IsRepeated = lineInfo.Fields[0] == "repeated";
                    int pos = 0;
                    if(pmf.IsRepeated == true)
                    {
                        pos++;
                    }
                    pmf.TypeName = lineInfo.Fields[pos];
                    // Only a result of MessageOrEnum gets resolved later: ProccessOnReadEnd turns
                    // those fields into Enum or Message once all files read so far are registered.
                    FieldType ft = FieldTypeUtils.GetFieldType(pmf.TypeName);
                    pmf.FieldType = ft;
                    pos++;
                    pmf.Name = FormatFieldName(lineInfo.Fields[pos], nameNeedUpper);
                    pos++;
                    pmf.Number = Int32.Parse(lineInfo.Fields[pos]);
                    // Options follow as name/value pairs, and the loop runs while two more tokens
                    // remain. In the trace above it reads repeatedcount and 16 once and stops at
                    // pos 5. A trailing single token is ignored, and so are unknown option names.
                    while(lineInfo.Fields.Length > pos + 2)
                    {
                        pos++;
                        string optName = lineInfo.Fields[pos];
                        pos++;
                        string optValue = lineInfo.Fields[pos];
                        if(optName == "default")
                        {
                            ExceptionUtils.Throw("protocsstruct not support default option in message filed at line {0}", lineInfo.LineNum);
                        }
                        if(optName == "stringlength")
                        {
                            if(ft != FieldType.String)
                            {
                                ExceptionUtils.Throw("protocsstruct option stringlength need string type filed at line {0}", lineInfo.LineNum);
                            }
                            pmf.StringLength = Int32.Parse(optValue);
                            // The length is checked first against the 8 to 32768 range, then
                            // against FieldTypeUtils' own rule for valid lengths.
                            if(pmf.StringLength < 8 || pmf.StringLength > 32768)
                            {
                                ExceptionUtils.Throw("protocsstruct option stringlength need in range 8 ~ {0} at line {1}", 32768, lineInfo.LineNum);
                            }
                            if(FieldTypeUtils.IsValidStringLength(pmf.StringLength) == false)
                            {
                                ExceptionUtils.Throw("protocsstruct option stringlength need times with 8 at line {0}", lineInfo.LineNum);
                            }
                        }
                        if(optName == "repeatedcount")
                        {
                            // Bytes fields may use this option without the repeated label, because
                            // their size is also a fixed element count.
                            if(pmf.IsRepeated == false && pmf.FieldType != FieldType.Bytes)
                            {
                                ExceptionUtils.Throw("protocsstruct option repeatedcount need repeated at line {0}", lineInfo.LineNum);
                            }
                            pmf.RepeatedCount = Int32.Parse(optValue);
                            if(FieldTypeUtils.IsValidRepeatedCount(pmf.RepeatedCount) == false)
                            {
                                ExceptionUtils.Throw("protocsstruct option repeatedcount need times with 2 at line {0}", lineInfo.LineNum);
                            }
                        }
                    }
                    // Strings, bytes and repeated fields have no dynamic size in the fixed layout,
                    // so their capacity option is mandatory.
                    if(ft == FieldType.String && pmf.StringLength == 0)
                    {
                        ExceptionUtils.Throw("protocsstruct option stringlength need by string type at line {0}", lineInfo.LineNum);
                    }
                    if((pmf.IsRepeated == true || ft == FieldType.Bytes) && pmf.RepeatedCount == 0)
                    {
                        ExceptionUtils.Throw("protocsstruct option repeatedcount need by repeated field type at line {0}", lineInfo.LineNum);
                    }
                    currentMessage.Fields.Add(pmf);
                    return;
                }
            }

            // A closing brace with no open block does nothing.
            if(lineInfo.LineType == LineType.End)
            {
                if (this.currentEnum != null)
                {
                    // Values and fields are kept sorted by number. OrderBy is stable, so equal
                    // numbers keep their source order and are not rejected.
                    currentEnum.Values = currentEnum.Values.OrderBy(o => o.Number).ToList();
                    pd.Enums.Add(currentEnum);
                    currentEnum = null;
                    return;
                }
                if (this.currentMessage != null)
                {
                    // FieldsMap is keyed by the formatted name. Dictionary.Add throws on a
                    // duplicate, so two fields with the same name fail the parse here.
                    currentMessage.Fields = currentMessage.Fields.OrderBy(o => o.Number).ToList();
                    foreach (var pmf in currentMessage.Fields)
                    {
                        currentMessage.FieldsMap.Add(pmf.Name, pmf);
                    }
                    pd.Messages.Add(currentMessage);
                    currentMessage = null;
                }
            }
        }

        /// <summary>
        /// Capitalizes only the first character, so userId becomes UserId. Names that already start
        /// upper-case are returned unchanged, and so is every name when nameNeedUpper is false.
        /// </summary>
        string FormatFieldName(string name, bool nameNeedUpper)
        {
            if(nameNeedUpper == false)
            {
                return name;
            }

            if(char.IsUpper(name[0]) == true)
            {
                return name;
            }
            StringBuilder sb = new StringBuilder(32);
            for(int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if(i == 0)
                {
                    c = char.ToUpper(c);
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a PascalCase name with the enum's own name removed as a prefix. Trace for enum
        /// ColorType and value COLOR_TYPE_RED: the value has no lowercase letter, so allUpper is
        /// true. COLOR and TYPE match the enum name, ignoring case and underscores. The next
        /// letter, R, finds the name fully matched and clears the builder. Then R, e and d are
        /// appended, giving Red.
        /// </summary>
        void FormatEnumValueName(string enumName, ProtoEnumValue enumValue)
        {
            string orname = enumValue.OriginalName;

            int posInEnumName = 0;
            bool begin = true; // 整个词首字母必须大写
            bool contains = true;
            bool allUpper = true; // 用来判断全是大写字母
            // allUpper ignores underscores and is true when no lowercase letter appears. Values
            // like RED_APPLE have their non-initial letters lowered, while mixed case like
            // redApple keeps them.
            for(int i = 0; i < orname.Length; i++)
            {
                char c = orname[i];
                if(c == '_')
                {
                    continue;
                }
                if(char.IsLower(c) == true)
                {
                    allUpper = false;
                    break;
                }
            }

            bool split = false;
            
            StringBuilder sb = new StringBuilder(32);
            for(int i = 0; i < orname.Length; i++)
            {
                char c = orname[i];
                if(c == '_')
                {
                    begin = true;
                    continue;
                }
                // The prefix match is checked one character at a time and abandoned at the first
                // mismatch. For enum Color, RED_APPLE fails at once and becomes RedApple with
                // nothing dropped.
                if(posInEnumName < enumName.Length && contains == true)
                {
                    char c2 = enumName[posInEnumName];
                    posInEnumName++;
                    if(char.ToLower(c) != char.ToLower(c2))
                    {
                        contains = false;
                    }
                }
                else if(split == false && posInEnumName == enumName.Length && contains == true)
                {
                    // Fires at most once, on the first character after a full prefix match. A
                    // value spelled exactly like the enum name keeps it, because no character
                    // follows to trigger the clear.
                    sb.Clear();
                    split = true;
                }
                // An underscore starts a new word, and the first character also counts as a word
                // start because begin starts true.
                if(begin == true)
                {
                    c = char.ToUpper(c);
                    begin = false;
                }
                else if(allUpper == true)
                {
                    c = char.ToLower(c);
                }
                sb.Append(c);
            }
            enumValue.Name = sb.ToString();
        }

        /// <summary>
        /// Cuts at the first '//' wherever it occurs and trims the rest. It then drops one trailing
        /// ';', but only when that is the line's single semicolon, so 'int32 a = 1; // id' becomes
        /// 'int32 a = 1'.
        /// </summary>
        string DeleteComment(string lineContent)
        {
            int commentPos = lineContent.IndexOf("//");
            if(commentPos != -1)
            {
                lineContent = lineContent.Substring(0, commentPos);
                if (string.IsNullOrEmpty(lineContent) == true)
                {
                    return string.Empty;
                }
            }
            lineContent = lineContent.Trim();
            if (lineContent.Length > 0 && lineContent.IndexOf(';') == lineContent.Length - 1)
            {
                lineContent = lineContent.Substring(0, lineContent.Length - 1);
            }
            return lineContent;
        }

        /// <summary>
        /// Tabs become spaces because tokenizing later splits on the space character only.
        /// </summary>
        string Escape(string lineContent)
        {
            if(lineContent.Contains('\t') == true)
            {
                lineContent = lineContent.Replace('\t', ' ');
            }
            return lineContent;
        }

        /// <summary>
        /// Only the text before the first brace is tokenized, and '{' is checked before '}'.
        /// Anything after the brace on that line is not read. A line holding only '}' yields just
        /// an End entry.
        /// </summary>
        List<ProtoFileLine> GetComplexLineInfo(int lineNum, string line)
        {
            List<ProtoFileLine> infoList = new List<ProtoFileLine>();
            if(line.Contains('{') == true)
            {
                int pos = line.IndexOf('{');
                string prefix = line.Substring(0, pos);
                ProtoFileLine pfl = GetSimpleLineInfo(lineNum, prefix);
                if(pfl != null)
                {
                    infoList.Add(pfl);
                }
                ProtoFileLine pfl2 = new ProtoFileLine();
                pfl2.LineNum = lineNum;
                pfl2.LineType = LineType.Begin;
                infoList.Add(pfl2);
                return infoList;
            }
            if(line.Contains('}') == true)
            {
                int pos = line.IndexOf('}');
                string prefix = line.Substring(0, pos);
                ProtoFileLine pfl = GetSimpleLineInfo(lineNum, prefix);
                if(pfl != null)
                {
                    infoList.Add(pfl);
                }
                ProtoFileLine pfl2 = new ProtoFileLine();
                pfl2.LineNum = lineNum;
                pfl2.LineType = LineType.End;
                infoList.Add(pfl2);
                return infoList;
            }
            ProtoFileLine pfl3 = GetSimpleLineInfo(lineNum, line);
            if(pfl3 != null)
            {
                infoList.Add(pfl3);
            }
            return infoList;
        }

        /// <summary>
        /// Equals signs, square brackets and commas become separators, and runs of spaces collapse
        /// to one. So 'string nick = 2 [stringlength = 16]' splits into [string, nick, 2,
        /// stringlength, 16]. The first token picks the line type; a line not starting with a known
        /// keyword is treated as field content.
        /// </summary>
        ProtoFileLine GetSimpleLineInfo(int lineNum, string line)
        {
            line = line.Trim();
            if(string.IsNullOrEmpty(line) == true)
            {
                return null;
            }
            ProtoFileLine pfl = new ProtoFileLine();
            pfl.LineNum = lineNum;
            line = line.Replace('=', ' ');
            line = line.Replace('[', ' ');
            line = line.Replace(']', ' ');
            line = line.Replace(',', ' ');
            while (line.Contains("  "))
            {
                line = line.Replace("  ", " ");
            }
            line = line.Trim();
            string[] fields = line.Split(' ');
            pfl.Fields = fields;
            if(fields[0] == "syntax")
            {
                pfl.LineType = LineType.Syntax;
                return pfl;
            }
            if(fields[0] == "package")
            {
                pfl.LineType = LineType.Package;
                return pfl;
            }
            if(fields[0] == "option")
            {
                pfl.LineType=LineType.Option;
                return pfl;
            }
            if (fields[0] == "import")
            {
                pfl.LineType = LineType.Import;
                return pfl;
            }
            if (fields[0] == "enum")
            {
                pfl.LineType = LineType.Enum;
                return pfl;
            }
            if (fields[0] == "message")
            {
                pfl.LineType = LineType.Message;
                return pfl;
            }
            pfl.LineType = LineType.FiledContent;
            return pfl;
        }

        /// <summary>
        /// The maps are filled with Dictionary.Add, so two enums or two messages with the same name
        /// throw.
        /// </summary>
        void ProccessOnReadEnd()
        {
            foreach(var em in pd.Enums)
            {
                pd.EnumsMap.Add(em.Name, em);
            }

            foreach (var msg in pd.Messages)
            {
                pd.MessagesMap.Add(msg.Name, msg);
            }

            foreach (var msg in pd.Messages)
            {
                foreach(var ff in msg.Fields)
                {
                    // Enums are looked up before messages, so a name used for both resolves to the
                    // enum. A name found in neither aborts the parse.
                    if(ff.FieldType == FieldType.MessageOrEnum)
                    {
                        ProtoEnum? em = Singleton<ProtoDescriptorAll>.Instance.GetEnumByName(ff.TypeName);
                        if(em != null)
                        {
                            ff.FieldType = FieldType.Enum;
                            ff.Enum = em;
                            continue;
                        }
                        ProtoMessage? m = Singleton<ProtoDescriptorAll>.Instance.GetMessageByName(ff.TypeName);
                        if(m != null)
                        {
                            ff.FieldType = FieldType.Message;
                            ff.Message = m;
                            continue;
                        }
                        ExceptionUtils.Throw("parse error, unknow type {0}", ff.TypeName);
                    }
                }
            }
            // Sizes are computed only after every field type is resolved, because CalcStructSize
            // reads Message references and Message field types.
            foreach (var msg in pd.Messages)
            {
                msg.Calc();
            }
        }

        /// <summary>
        /// Each line must exactly equal a message name from this file, with no trimming. Lines
        /// containing '//' anywhere are skipped, and unknown names are ignored without notice. A
        /// missing file only prints a message.
        /// </summary>
        void ParseGenClassDescCfg(string file)
        {
            if(string.IsNullOrEmpty(file) == true)
            {
                return;
            }
            if(File.Exists(file) == false)
            {
                Console.WriteLine("genclasscfg file {0} not exist", file);
                return;
            }
            string[] lines = File.ReadAllLines(file);
            for(int i = 0; i < lines.Length; i++)
            {
                if(lines[i].Contains("//") == true)
                {
                    continue;
                }
                ProtoMessage? pm;
                if(pd.MessagesMap.TryGetValue(lines[i], out pm) == true)
                {
                    pd.MessagesNeedClassDesc.Add(pm);
                }
            }
        }
    }
}
