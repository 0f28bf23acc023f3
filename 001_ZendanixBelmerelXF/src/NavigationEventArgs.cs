/*
 * Carries the navigation mode and an optional parameter; frames pass the query-like parameter
 * string to pages being shown.
 */
using System;

namespace Zendanix.Belmerel.XF
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(NavigationMode navigationMode, object parameter)
        {
            NavigationMode = navigationMode;
            Parameter = parameter;
        }

        public NavigationMode NavigationMode { get; set; }
        public object Parameter { get; set; }
    }
}
