/*
 * Wraps a NavigationPage stack and relays its push and pop events to pages that implement
 * INavigatable, so each page hears when it is left and when it is shown. NavigateAsync creates the
 * page from its type and stores the parameter string, which the Pushed handler then hands to the
 * new page. GoBackAsync asks the current page first and can be cancelled. _prevPage tracks the
 * page last shown so it can be told it was left, and _goingBack stops a page being told twice.
 * Frames register with AppStateManager when created and unregister on Dispose.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
    public class NavigationFrame : NavigationPage, INavigationService, IDisposable
    {

        /// <summary>
        /// Whether pages lie above the root: set on push, recomputed from the stack on pop, cleared
        /// on pop to root.
        /// </summary>
        bool _canGoBack;
        /// <summary>
        /// Set only while GoBackAsync awaits PopAsync.
        /// </summary>
        bool _goingBack;
        /// <summary>
        /// Parameter for the next pushed page, stored by NavigateAsync just before PushAsync.
        /// </summary>
        string _childparams;

        public NavigationFrame(string framename, Page initialpage) : base(initialpage)
        {
            Name = framename;
            AppStateManager.Current.RegisterFrame(this);
            INavigatable bubupage = initialpage as INavigatable;
            if (bubupage != null)
            {
                // The root page gets this frame as its navigation service; later pages get it in
                // InstantiatePage and again in the Pushed handler.
                bubupage.NavigationService = this;
            }
            _prevPage = initialpage;
            Pushed += NavigationFrame_Pushed;
            Popped += NavigationFrame_Popped;
            PoppedToRoot += NavigationFrame_PoppedToRoot;
        }

        public void Dispose()
        {
            AppStateManager.Current.UnregisterFrame(this);
        }

        async void NavigationFrame_Pushed(object sender, Xamarin.Forms.NavigationEventArgs e)
        {
            // After any push, the frame can go back until only the root is left.
            _canGoBack = true;
            if (_prevPage is INavigatable)
            {
                INavigatable bubupage = _prevPage as INavigatable;
                await bubupage.NavigatingFromAsync(new NavigatingCancelEventArgs()); //dummy not actually used
                // New mode tells the page it is being covered rather than removed.
                await bubupage.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.New, null));
            }
            if (e.Page is INavigatable)
            {
                INavigatable bubupage = e.Page as INavigatable;
                bubupage.NavigationService = this;
                NavigationEventArgs args = new NavigationEventArgs(NavigationMode.New, _childparams);
                // The parameter goes to this page only, not to a later direct push.
                _childparams = null;
                // This call is not awaited, so the push event returns before the new page finishes
                // loading; a failed load is logged.
                LogFailure(bubupage.NavigatedToAsync(args));
            }
            _prevPage = e.Page;
        }

        async void NavigationFrame_PoppedToRoot(object sender, Xamarin.Forms.NavigationEventArgs e)
        {
            _canGoBack = false;
            // The page left is told, as on a pop, and the root is returned to.
            if (_prevPage is INavigatable)
            {
                INavigatable bubupage = _prevPage as INavigatable;
                await bubupage.NavigatingFromAsync(new NavigatingCancelEventArgs());//dummy not actually used
                await bubupage.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.Back, null));
            }
            if (CurrentPage is INavigatable)
            {
                LogFailure((CurrentPage as INavigatable).NavigatedToAsync(new NavigationEventArgs(NavigationMode.Back, null)));
            }
            _prevPage = CurrentPage;
        }

        async void NavigationFrame_Popped(object sender, Xamarin.Forms.NavigationEventArgs e)
        {
            // Recomputed from the stack because a pop may also be started outside GoBackAsync;
            // with only the root left it is false.
            _canGoBack = Navigation.NavigationStack.Count > 1;
            // GoBackAsync has already asked and told the popped page.
            if (e.Page is INavigatable && !_goingBack)
            {
                INavigatable bubupage = e.Page as INavigatable;
                await bubupage.NavigatingFromAsync(new NavigatingCancelEventArgs());//dummy not actually used
                await bubupage.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.Back, null));
            }
            if (CurrentPage is INavigatable)
            {
                LogFailure((CurrentPage as INavigatable).NavigatedToAsync(new NavigationEventArgs(NavigationMode.Back, null)));
            }
            _prevPage = CurrentPage;
        }


        /// <summary>
        /// Logs a page's failed NavigatedToAsync, which the push and pop handlers do not await.
        /// </summary>
        static void LogFailure(Task navigatedTo)
        {
            // Only faulted tasks reach the logger; t.Exception is the AggregateException holding
            // the failure.
            navigatedTo.ContinueWith(t => XamarinFormsApplicationBase.Current.LogException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        #region INavigationService Implementation


        public bool CanGoBack
        {
            get { return _canGoBack; }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        public string Name { get; set; }

        Page _prevPage;

        public bool SetNavigationState(string state)
        {
            return false;
        }

        public string GetNavigationState()
        {
            return string.Empty;
        }

        public async System.Threading.Tasks.Task<bool> GoBackAsync()
        {
            // Throws rather than returning false when only the root remains; NavigateBackAsync
            // checks CanGoBack first.
            if (!CanGoBack)
            {
                throw new InvalidOperationException("Cannot navigate back, no page in navigation history.");
            }
            //Ask current page
            if (CurrentPage is INavigatable)
            {
                INavigatable bubupage = CurrentPage as INavigatable;
                NavigatingCancelEventArgs args = new NavigatingCancelEventArgs() { Cancel = false, NavigationMode = NavigationMode.Back };
                await bubupage.NavigatingFromAsync(args);

                // A cancelled request leaves the stack untouched and returns false.
                if (args.Cancel)
                {
                    return false;
                }
                NavigationEventArgs donavargs = new NavigationEventArgs(NavigationMode.Back, null);
                await bubupage.NavigatedFromAsync(donavargs);
            }

            // The flag is set only for the duration of PopAsync so the Popped handler can read it.
            _goingBack = true;
            await PopAsync();
            _goingBack = false;
            return true;
        }

        public Task<bool> NavigateAsync(Type targetPageType)
        {
            return NavigateAsync(targetPageType, string.Empty);
        }

        public async System.Threading.Tasks.Task<bool> NavigateAsync(Type targetPageType, string parameter)
        {
            Page page = null;

            // The type goes through its assembly-qualified name into Type.GetType; if creation
            // fails, nothing is pushed and false is returned.
            page = InstantiatePage(targetPageType.AssemblyQualifiedName);
            if (page != null)
            {
                // Stored before the push so the Pushed handler can hand it to the new page.
                _childparams = parameter;
                await PushAsync(page, true);
                return true;
            }

            return false;
        }

        private Page InstantiatePage(string targetPageTypeName)
        {
            Page targetpage = null;

            try
            {
                // Needs a public parameterless constructor; errors are logged with the type name,
                // and both errors and non-Page objects yield null.
                targetpage = System.Activator.CreateInstance(Type.GetType(targetPageTypeName)) as Page;

                if (targetpage == null && Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                INavigatable navigatable = ((targetpage) as INavigatable);
                if (navigatable != null)
                {
                    navigatable.NavigationService = this;
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                XamarinFormsApplicationBase.Current.LogMessage(string.Format("Navigation error, cannot instantiate page {0}, Error: {1}", targetPageTypeName, ex.Message));
            }

            return targetpage;
        }

        #endregion
    }
}
