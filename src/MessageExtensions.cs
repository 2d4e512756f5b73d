/*
 * Factory helpers that wrap a byte array in a new CodedInputStream or CodedOutputStream.
 */
namespace ProtoCSStruct
{
    public static class MessageExtensions
    {
        public static CodedInputStream GetInputStream(byte[] data)
        {
            return new CodedInputStream(data);
        }

        public static CodedOutputStream GetOutPutSteam(byte[] data)
        {
            return new CodedOutputStream(data);
        }
    }

}
