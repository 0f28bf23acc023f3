using System.Collections.Generic;

namespace Zendanix.Belmerel.Shared
{
    /// <summary>
    /// A request a view logic raises to its page through ViewActionRequestTarget.
    /// </summary>
    public abstract class ViewRequestArgs
    {
        public bool Handled { get; set; }
    }

    public class NavigateBackRequestArgs : ViewRequestArgs
    {
    }

    /// <summary>
    /// A request for the view registered under ViewID, with its navigation parameters.
    /// </summary>
    public abstract class ViewIDRequestArgs : ViewRequestArgs
    {
        protected ViewIDRequestArgs(string viewID, Dictionary<string, string> parameters)
        {
            ViewID = viewID;
            Parameters = parameters ?? new Dictionary<string, string>();
        }

        public string ViewID { get; }
        public Dictionary<string, string> Parameters { get; }
    }

    public class NavigateToRequestArgs : ViewIDRequestArgs
    {
        public NavigateToRequestArgs(string viewID, Dictionary<string, string> parameters = null) : base(viewID, parameters)
        {
        }
    }

    /// <summary>
    /// Navigates the application's root frame instead of the page's own.
    /// </summary>
    public class GlobalNavigationRequestArgs : ViewIDRequestArgs
    {
        public GlobalNavigationRequestArgs(string viewID, Dictionary<string, string> parameters = null) : base(viewID, parameters)
        {
        }
    }

    /// <summary>
    /// Shows the view as the detail page of a master-detail or flyout page.
    /// </summary>
    public class ShowDetailPageArgs : ViewIDRequestArgs
    {
        public ShowDetailPageArgs(string viewID, Dictionary<string, string> parameters = null) : base(viewID, parameters)
        {
        }
    }

    /// <summary>
    /// With DelayedLoad the tab's page loads on its first selection.
    /// </summary>
    public class AddTabRequestArgs : ViewIDRequestArgs
    {
        public AddTabRequestArgs(string tabID, string viewID, string caption, string icon = null, bool delayedLoad = false, Dictionary<string, string> parameters = null) : base(viewID, parameters)
        {
            TabID = tabID;
            Caption = caption;
            Icon = icon;
            DelayedLoad = delayedLoad;
        }

        public string TabID { get; }
        public string Caption { get; }
        public string Icon { get; }
        public bool DelayedLoad { get; }
    }

    /// <summary>
    /// The page sets Result to the button chosen.
    /// </summary>
    public class MessageBoxRequestArgs : ViewRequestArgs
    {
        public MessageBoxRequestArgs(string caption, string text, MessageButton buttons)
        {
            Caption = caption;
            Text = text;
            Buttons = buttons;
        }

        public string Caption { get; }
        public string Text { get; }
        public MessageButton Buttons { get; }
        public MessageResult Result { get; set; }
    }

    public class WebBrowserRequestArgs : ViewRequestArgs
    {
        public WebBrowserRequestArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class ShareFilesRequestArgs : ViewRequestArgs
    {
        public ShareFilesRequestArgs(string caption, List<string> files)
        {
            Caption = caption;
            Files = files;
        }

        public string Caption { get; }
        public List<string> Files { get; }
    }
}
