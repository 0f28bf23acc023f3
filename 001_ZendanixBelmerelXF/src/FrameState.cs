/*
 * Serializable navigation record for one frame: per-page state dictionaries keyed by page type
 * name, plus a navigation string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zendanix.Belmerel.XF
{
    [DataContract]
    public class FrameState
    {
        [DataMember]
        public Dictionary<string,Dictionary<string,object>> PageStates = new Dictionary<string, Dictionary<string, object>>();
        [DataMember]
        public string NavigationState = null;

    }
}
