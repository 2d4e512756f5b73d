namespace ProtoCSStruct
{
    // represents a line in a proto file
    public class ProtoFileLine
    {
        public int LineNum;
        public LineType LineType;
        /// <summary>
        /// The tokens of the line, read according to LineType.
        /// </summary>
        public string[] Fields;
    }
}
