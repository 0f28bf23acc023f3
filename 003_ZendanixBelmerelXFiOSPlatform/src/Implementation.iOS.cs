/*
 * Supplies the iOS SSID lookup, which returns an already completed task whose result is always
 * null.
 */
using Foundation;
using UIKit;

using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.Shared.Storage.LocalFS;
using Zendanix.Belmerel.Shared.Storage;
using System.Threading.Tasks;
using Zendanix.Belmerel.Shared;

namespace Zendanix.Belmerel.XFiOSPlatform
{
    public partial class XFiOSImplementation
    {
        public Task<string> GetSSID()
        {
            return Task.FromResult<string>(null);
        }
    }
    
}
