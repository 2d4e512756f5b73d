/*
 * Emits a C# enum declaration into a FileWriter: one "Name = Number," line per proto enum value
 * inside an indented brace block, then a blank line.
 */
namespace ProtoCSStruct
{
    public class EnumWriter
    {
        public void Write(ProtoEnum protoEnum, FileWriter fw)
        {
            fw.Write("public enum " + protoEnum.Name);
            fw.Write("{");
            fw.Indent();
            foreach (var field in protoEnum.Values)
            {
                fw.Write(field.Name + " = " + field.Number + ",");
            }
            fw.Outdent();
            fw.Write("}");
            fw.Write("");


        }
    }
}
