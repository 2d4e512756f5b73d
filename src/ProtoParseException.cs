/*
 * Defines the generator's exception type and a helper that formats a message with string.Format
 * and always throws it.
 */
using System;

namespace ProtoCSStruct
{
    public class ProtoParseException: Exception
    {
        public ProtoParseException(string message): base(message)
        {

        }
    }

    public static class ExceptionUtils
    {
        public static void Throw(string format,params object[] argv)
        {
            throw new ProtoParseException(string.Format(format, argv));
        }
    }
}
