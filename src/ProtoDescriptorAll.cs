/*
 * Process-wide singleton collecting the descriptors of all parsed proto files and resolving enum
 * and message names across them. Descriptors are searched in list order, the first match wins, and
 * null comes back when no file defines the name.
 */
using System.Collections.Generic;

namespace ProtoCSStruct
{
    public class ProtoDescriptorAll : Singleton<ProtoDescriptorAll>
    {
        public List<ProtoDescriptor> AllProtoDescriptor = new List<ProtoDescriptor>();
        public ProtoEnum GetEnumByName(string name)
        {
            foreach (var desc in AllProtoDescriptor)
            {
                var es = desc.GetEnumByName(name);
                if(es != null)
                {
                    return es;
                }
            }

            return null;
        }        
        public ProtoMessage GetMessageByName(string name)
        {
            foreach (var desc in AllProtoDescriptor)
            {
                var es = desc.GetMessageByName(name);
                if(es != null)
                {
                    return es;
                }
            }
            return null;
        }
    }
}
