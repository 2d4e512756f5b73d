namespace ProtoCSStruct
{
    /// <summary>
    /// Kind of a message field. MessageOrEnum is a type name not yet resolved; linking turns it into
    /// Enum or Message.
    /// </summary>
    public enum FieldType
    {
        MessageOrEnum,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Bool,
        String,
        Bytes,
        Enum,
        Message,
    }
}
