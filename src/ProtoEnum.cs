using System;
using System.Collections.Generic;

namespace ProtoCSStruct
{
    // an enum
    public class ProtoEnum
    {
        public string Name; // Enum name
        public List<ProtoEnumValue> Values = new List<ProtoEnumValue>(); // Value names and numbers
    }
    public class ProtoEnumValue
    {
        /// <summary>
        /// OriginalName keeps the schema spelling, and Name is the identifier used in the output.
        /// </summary>
        public string OriginalName;
        public string Name;
        public int Number;
    }
}
