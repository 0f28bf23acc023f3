/*
 * Carries a navigation mode and a Cancel flag that a page sets to stop leaving.
 */
using System;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
    public class NavigatingCancelEventArgs : EventArgs
    {
        public NavigationMode NavigationMode { get; set; }
        public bool Cancel { get; set; }
    }

}
