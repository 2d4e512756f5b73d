/*
 * Holds everything parsed from one proto file: the source and output names, plus enums and
 * messages each kept both as an ordered list and a name-keyed dictionary, and a list of messages
 * that also need a class form. The constructor starts every collection empty, and lookups return
 * null for an unknown name instead of throwing.
 */
using System.Collections.Generic;

namespace ProtoCSStruct
{
    // represents the contents of a whole proto file
    public class ProtoDescriptor
    {
        public ProtoDescriptor()
        {
            Enums = new List<ProtoEnum>();
            EnumsMap = new Dictionary<string, ProtoEnum>();
            Messages = new List<ProtoMessage>();
            MessagesMap = new Dictionary<string, ProtoMessage>();
            MessagesNeedClassDesc = new List<ProtoMessage>();
        }

        public string ProtoFile; // The original proto file
        public string NameSpace;
        public string OutPutPath;
        public string OutPutFile;
        public string EnumOutPutFile;
        public string ClassOutPutFile;

        public List<ProtoEnum> Enums; // The enumerations
        public Dictionary<string, ProtoEnum> EnumsMap;
        /// <summary>
        /// Returns the enum registered under name, or null when EnumsMap has no entry for it.
        /// </summary>
        public ProtoEnum GetEnumByName(string name)
        {
            if(EnumsMap.ContainsKey(name))
            {
                return EnumsMap[name];
            }
            return null;
        }

        public List<ProtoMessage> Messages; // The messages
        public Dictionary<string, ProtoMessage> MessagesMap;
        /// <summary>
        /// Same contract as GetEnumByName, searching MessagesMap.
        /// </summary>
        public ProtoMessage GetMessageByName(string name)
        {
            if (MessagesMap.ContainsKey(name))
            {
                return MessagesMap[name];
            }
            return null;
        }
        public List<ProtoMessage> MessagesNeedClassDesc;
    }
}
