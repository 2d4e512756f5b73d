using System.IO;

namespace ProtoCSStruct
{
    /// <summary>
    /// Thrown when the input is not valid protobuf data, or holds more than a fixed-size struct can
    /// take.
    /// </summary>
    public class InvalidProtocolBufferException : IOException
    {
        public InvalidProtocolBufferException(string message) : base(message)
        {
        }

        public static InvalidProtocolBufferException TruncatedMessage()
        {
            return new InvalidProtocolBufferException("input ended in the middle of a field, or a nested message's length is wrong");
        }

        public static InvalidProtocolBufferException MoreDataAvailable()
        {
            return new InvalidProtocolBufferException("input holds more elements than the fixed-size container can take");
        }
    }
}
