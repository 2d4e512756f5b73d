/*
 * Builds indented multi-line text in memory with a four-space indent level; ToString returns the
 * result. WriteLine splits text on newlines and hands each piece to WriteRawLine, which adds the
 * current indent and ends the line.
 */
using System;
using System.Text;

namespace ProtoCSStruct
{
    public class MessageFormat
    {
        string _indent = "";

        public void Indent()
        {
            _indent += "    ";
        }

        public void Outdent()
        {
            // Must pair with an earlier Indent; on an empty indent Substring throws.
            _indent = _indent.Substring(0, _indent.Length - 4);
        }

        StringBuilder _sb=new StringBuilder();
        public override string ToString()
        {
            return _sb.ToString();
        }

        public void WriteLine(string line)
        {
            if (line == "\n" || string.IsNullOrEmpty(line))
            {
                _sb.Append('\n');
                return;
            }

            if (line.Length > 0)
            {
                if (line.Contains("\n"))
                {
                    var lines = line.Split('\n');
                    int i = 0;
                    foreach (var item in lines)
                    {
                        // Only the last piece is dropped when empty. So "a\nb\n" splits into a, b
                        // and an empty tail and yields two lines, while an empty middle piece
                        // still becomes a bare newline.
                        if (i != lines.Length - 1 || !string.IsNullOrEmpty(item))
                        {
                            WriteRawLine(item);
                        }
                        i++;
                    }
                }
                else
                {
                    WriteRawLine(line);
                }
            }
        }

        private void WriteRawLine(string line)
        {
            if (line == "\n" || string.IsNullOrEmpty(line))
            {
                _sb.Append('\n');
                return;
            }
            if (line.Length > 0)
            {
                if (_indent.Length > 0)
                {
                    _sb.Append(_indent);
                }
                _sb.Append(line);
                if (line[line.Length - 1] != '\n')
                {
                    _sb.Append('\n');
                }
            }
        }
    }
}
