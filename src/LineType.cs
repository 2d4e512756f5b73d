namespace ProtoCSStruct
{
    /// <summary>
    /// Kind of one entry of a proto file line.
    /// </summary>
    public enum LineType
    {
        Syntax,
        Package,
        Option,
        Import,
        Enum,
        Message,
        FiledContent,
        Begin,
        End,
    }
}
