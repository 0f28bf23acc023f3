/*
 * Holds a page type name and a parameter string as a serializable data contract.
 */
using System.Runtime.Serialization;

namespace Zendanix.Belmerel.XF
{
    [DataContract]
    public class NavigationStackItem 
    {
        [DataMember]
        public string PageTypeName { get; set; }
        [DataMember]
        public string Parameters { get; set; }

    }

   
}
