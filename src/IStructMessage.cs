namespace ProtoCSStruct
{
    /// <summary>
    /// A generated message struct, as StructMessageParser and StructMessageParseUtils use it.
    /// </summary>
    public interface IStructMessage<T> where T : struct
    {
        string GetName();
        int CalculateSize();
        void Clear();
        void WriteTo(CodedOutputStream output);
        void ReadFrom(CodedInputStream input);
    }
}
