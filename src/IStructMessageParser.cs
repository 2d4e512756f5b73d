/*
 * Parses byte arrays into a reusable struct message and exposes it through a type-independent
 * interface, plus static helpers for one-off parse and serialize calls. StructMessageParser keeps
 * one message value and one input stream across calls, so an instance holds only its latest parse.
 */
namespace ProtoCSStruct
{
    /// <summary>
    /// The parts of a StructMessageParser that do not depend on its message type.
    /// </summary>
    public interface IStructMessageParser
    {
        void ParseFrom(byte[] data);
        string GetMessageString();
        string GetMessageName();
        IStructMessageParser Clone();
    }

    public class StructMessageParser<T>  : IStructMessageParser where T : struct,IStructMessage<T>

    {
        T structData;
        CodedInputStream input = null;

        public void ParseFrom(byte[] data)
        {
            // The input stream is created on the first parse and re-initialised with the new data
            // afterwards.
            if (input != null)
            {
                input.Init(data);
            }
            else
            {
                input = new CodedInputStream(data);
            }
            // Clearing first stops fields from the previous parse from surviving into this one.
            structData.Clear();
            structData.ReadFrom(input);
        }

        public string GetMessageString()
        {
            return structData.ToString();
        }

        public string GetMessageName()
        {
            return structData.GetName();
        }

        /// <summary>
        /// Returns a ref to the held struct, so a caller's edits change the parser's copy.
        /// </summary>
        public ref T GetMessage()
        {
            return ref structData;
        }

        public ref T GetMessageClear()
        {
            structData.Clear();
            return ref structData;
        }

        public IStructMessageParser Clone()
        {
            // The clone gets a copy of the current struct value but no input stream; it builds its
            // own on its first ParseFrom.
            return new StructMessageParser<T>() { structData = structData };
        }
    }

    public static class StructMessageParseUtils
    {
        public static void ParseFrom<T>(ref T message, byte[] buffer) where T : struct,IStructMessage<T>
        {
            var cis = new CodedInputStream(buffer);

            // message is not cleared here, so ReadFrom starts from whatever it already holds.
            message.ReadFrom(cis);
        }

        public static byte[] ToByteArray<T>(ref T message) where T : struct, IStructMessage<T>
        {
            // The buffer is sized exactly to CalculateSize before WriteTo fills it.
            byte[] result = new byte[message.CalculateSize()];
            var output = new CodedOutputStream(result);

            message.WriteTo(output);
            return result;
        }
    }
}
