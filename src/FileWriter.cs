/*
 * Accumulates generated source text in memory and writes it to the named file only when
 * WriteToFile is called. Public Write calls go through a private single-line writer that adds the
 * current two-space indent and a trailing newline. The dictionary overload first applies text
 * substitutions.
 */
using System;
using System.IO;
using System.Text;

namespace ProtoCSStruct
{
    public class FileWriter
    {
        public FileWriter(string filename)
        {
            _filename = filename;
            _sb = new StringBuilder(1024000);
        }

        string _filename;
        StringBuilder _sb;

        public void WriteToFile()
        {
            var content = _sb.ToString();
            File.WriteAllText(_filename, content);
        }

        string _indent = "";

        public void Indent()
        {
            _indent += "  ";
        }

        public void Outdent()
        {
            // Must follow a matching Indent; on an empty indent the Substring length goes negative
            // and throws.
            _indent = _indent.Substring(0, _indent.Length - 2);
        }
        public void Write(params string[] lines)
        {
            foreach (var item in lines)
            {
                Write(item);
            }
        }
        private void Write(string line)
        {
            // Blank and null lines become a bare newline with no indent, so empty lines carry no
            // trailing spaces.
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
                // A line already ending in a newline is not given a second one.
                if (line[line.Length - 1] != '\n')
                {
                    _sb.Append('\n');
                }
            }
        }
        public void Write(System.Collections.Generic.Dictionary<string, string> vars, params string[] lines)
        {
            foreach (var _line in lines)
            {
                // Lines of two characters or fewer, such as "{" or "}", skip substitution. With
                // key "NAME" mapped to "Foo", "class NAME" becomes "class Foo"; keys are applied
                // in dictionary order.
                if (vars != null && vars.Count > 0 && _line != null && _line.Length > 2)
                {
                    var temp = _line;
                    foreach (var item in vars)
                    {
                        temp = temp.Replace(item.Key, item.Value);
                    }
                    Write(temp);
                }
                else
                {
                    Write(_line);
                }
            }
        }
    }
}
