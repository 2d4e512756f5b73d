/*
 * Describes one message field as parsed and resolved, and maps it to C# type names for generated
 * code. FieldType starts from the type token and may change to Enum or Message during resolution,
 * which also fills Enum or Message. RepeatedFiledBuffSize is written by the owning message's size
 * calculation.
 */
namespace ProtoCSStruct
{
    using System;

    public class ProtoMessageField
    {
        public FieldType FieldType;
        public string TypeName;
        public string Name;
        public int Number;
        public bool IsRepeated;
        /// <summary>
        /// Element capacity, used both for repeated fields and for bytes fields.
        /// </summary>
        public int RepeatedCount;
        public int StringLength;
        public ProtoEnum Enum;
        public ProtoMessage Message;
        public string RepeatedFiledTypeNameInCSharp;
        public int RepeatedFiledBuffSize;

        /// <summary>
        /// True only for the four integer kinds; bool, enum, string, bytes and message are not
        /// counted.
        /// </summary>
        public bool IsPrimitiveValueTypeField()
        {
            if(FieldType == FieldType.Int32 || FieldType == FieldType.UInt32 || FieldType == FieldType.Int64 || FieldType == FieldType.UInt64)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strings map to a fixed-capacity class chosen by StringLength, and enums and messages use
        /// their proto type name. Any other kind, such as an unresolved MessageOrEnum, throws.
        /// </summary>
        public string GetFiledTypeNameInCSharp()
        {
            if(this.FieldType == FieldType.Bool)
            {
                return "bool";
            }
            if(this.FieldType == FieldType.Int32)
            {
                return "int";
            }
            if(this.FieldType == FieldType.UInt32)
            {
                return "uint";
            }
            if(this.FieldType == FieldType.Int64)
            {
                return "long";
            }
            if(this.FieldType == FieldType.UInt64)
            {
                return "ulong";
            }
            if(this.FieldType == FieldType.Bytes)
            {
                return "byte[]";
            }
            if(this.FieldType == FieldType.String)
            {
                return FieldTypeUtils.GetFixedStringClassName(this.StringLength);
            }
            if(this.FieldType == FieldType.Enum || this.FieldType == FieldType.Message)
            {
                return this.TypeName;
            }
            ExceptionUtils.Throw("protocsstruct filed type error type {0} filed {1}", this.TypeName, this.Name);
            return "";
        }

        /// <summary>
        /// Picks an element name the same way, then asks FieldTypeUtils for a container name built
        /// from it and RepeatedCount. The result is cached in RepeatedFiledTypeNameInCSharp. A kind
        /// that matches no branch passes an empty element name.
        /// </summary>
        public string GetRepeatedFiledTypeNameInCSharp()
        {
            string name = "";
            if (this.FieldType == FieldType.Bool)
            {
                name = "Bool";
            }
            if (this.FieldType == FieldType.Int32)
            {
                name = "Int";
            }
            if (this.FieldType == FieldType.UInt32)
            {
                name = "Uint";
            }
            if (this.FieldType == FieldType.Int64)
            {
                name = "Long";
            }
            if (this.FieldType == FieldType.UInt64)
            {
                name = "Ulong";
            }
            if (this.FieldType == FieldType.Bytes)
            {
                name = "Byte";
            }
            if (this.FieldType == FieldType.Enum || this.FieldType == FieldType.Message)
            {
                name = this.TypeName;
            }
            if(this.FieldType == FieldType.String)
            {
                name = FieldTypeUtils.GetFixedStringClassName(this.StringLength);
            }
            this.RepeatedFiledTypeNameInCSharp = FieldTypeUtils.GetRepeatedMessageClassName(name, this.RepeatedCount);
            return this.RepeatedFiledTypeNameInCSharp;
        }
    }
}
