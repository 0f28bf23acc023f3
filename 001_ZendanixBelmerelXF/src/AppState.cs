using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Xamarin.Forms;

#if NETFX_CORE
using Windows.UI.Xaml.Navigation;
#endif

using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Shared.Storage;

namespace Zendanix.Belmerel.XF
{
    [DataContract]
    public class AppState
    {
        [DataMember]
        public Dictionary<string, object> ApplicationState;

        [DataMember]
        public Dictionary<string, FrameState> FrameState;
    }
}
