/*
 * A flyout root page hosts a navigation frame as its detail pane and drives a view-logic object
 * through the navigation lifecycle. On leaving, OnNavigatedFrom copies the logic's state into the
 * local State dictionary and then into the FrameState that AppStateManager returns, keyed by the
 * page's full type name. On arrival, OnNavigatedTo reverses that copy and then builds, restores or
 * refreshes the logic, depending on whether this is the first visit and on the navigation mode.
 * The logic raises requests through ViewActionRequestTarget, and OnViewActionRequested turns them
 * into navigation, detail-frame replacement or alert dialogs. The INavigationService members
 * forward to Detail when Detail implements that interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Shared;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
    /// <summary>
    /// Subclasses supply the view logic through CreateViewLogic, and the navigation host calls the
    /// public NavigatingFromAsync, NavigatedFromAsync and NavigatedToAsync members in that order of
    /// lifecycle.
    /// </summary>
    public abstract class FlyoutPageBase : FlyoutPage, INavigationService
    {
        /// <summary>
        /// _newInstance starts true, so the first OnNavigatedTo takes the first-visit path, which
        /// can restore saved state.
        /// </summary>
        public FlyoutPageBase()
        {
            this.Name = "RootFrame";
            _newInstance = true;

            NavigationCacheMode = NavigationCacheMode.Enabled;
        }

        /// <summary>
        /// Base layout runs first, then the application is asked to re-check screen orientation on
        /// every size change. This is skipped when no application instance exists.
        /// </summary>
        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (XamarinFormsApplicationBase.Current != null)
            {
                await XamarinFormsApplicationBase.Current.CheckScreenOrientationAsync();
            }
        }


        /// <summary>
        /// When set, this colour is applied to each new detail NavigationFrame; null leaves the
        /// frame's own default.
        /// </summary>
        public Color? BarTextColor { get; set; }

        public Color? BarBackColor { get; set; }

        /// <summary>
        /// Assigned in OnNavigatedTo and used as the BindingContext. A new navigation replaces it
        /// with a fresh instance.
        /// </summary>
        protected virtual ViewLogicBase Logic { get; set; }

        /// <summary>
        /// OnNavigatedTo calls Initialize on the returned object directly, so subclasses override
        /// this to return their view logic.
        /// </summary>
        protected virtual ViewLogicBase CreateViewLogic()
        {
            return null;
        }

        /// <summary>
        /// Stays true until the first OnNavigatedTo finishes its first-visit path. After that,
        /// non-New navigations reuse the existing Logic instead of recreating it.
        /// </summary>
        bool _newInstance;

        public INavigationService NavigationService { get; set; }

        public NavigationCacheMode NavigationCacheMode { get; set; }

        /// <summary>
        /// Writes the logic's state into State only. Copying it into the frame's PageStates happens
        /// in OnNavigatedFrom.
        /// </summary>
        public void SaveState()
        {
            if (Logic != null)
            {
                Logic.SaveState(State);
            }
        }

        /// <summary>
        /// Per-page key/value bag. Besides the logic's own keys, it holds a marker under the page's
        /// full type name: "Saved" after forward navigation and "" after back navigation.
        /// </summary>
        Dictionary<string, object> _state = new Dictionary<string, object>();

        protected Dictionary<string, object> State
        {
            get { return _state; }
        }

        public async Task NavigatingFromAsync(NavigatingCancelEventArgs e)
        {
            await OnNavigatingFrom(e);
        }
        /// <summary>
        /// The logic gets to veto leaving, and it is told whether the move is a back navigation. A
        /// false result sets Cancel so the host stays on this page.
        /// </summary>
        protected async virtual Task OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (!await Logic.NavigatingFromAsync(e.NavigationMode == NavigationMode.Back))
            {
                e.Cancel = true;
            }
        }

        public async Task NavigatedFromAsync(NavigationEventArgs e)
        {
            await OnNavigatedFrom(e);
        }

        protected async virtual Task OnNavigatedFrom(NavigationEventArgs e)
        {
            // Recorded so the next page's logic receives it as NavigatedFromView.
            XamarinFormsApplicationBase.Current.LastViewID = this.GetViewID();

            if (Logic != null)
            {
                Logic.NavigatedFrom(e.NavigationMode == NavigationMode.Back);
                // On a non-back departure the marker and state are saved, so a later back
                // navigation to a new instance can rebuild the logic. On back navigation the
                // marker is blanked, which sends any re-entry down the fresh-load path.
                if (e.NavigationMode != NavigationMode.Back)
                {
                    State[this.GetType().FullName] = "Saved";
                    Logic.SaveState(State);
                }
                else
                {
                    State[this.GetType().FullName] = "";
                }
                // Detaches the callback so the departed logic no longer routes view requests to
                // this page; OnNavigatedTo reattaches it.
                Logic.ViewActionRequestTarget = null;
            }

            // save page state
            string pageKey = this.GetType().FullName;
            // An existing entry is cleared and refilled rather than replaced. Copying from a
            // dictionary cannot add a duplicate key.
            FrameState fs = AppStateManager.Current.GetFrameState(this);
            if (fs.PageStates.ContainsKey(pageKey))
            {
                fs.PageStates[pageKey].Clear();
            }
            else
            {
                fs.PageStates[pageKey] = new Dictionary<string, object>();
            }

            foreach (KeyValuePair<string, object> v in State)
            {
                fs.PageStates[pageKey].Add(v.Key, v.Value);
            }
        }

        public async Task NavigatedToAsync(NavigationEventArgs e)
        {
            await OnNavigatedTo(e);
        }

        protected async virtual Task OnNavigatedTo(NavigationEventArgs e)
        {
            // load page state
            string pageKey = this.GetType().FullName;
            // Cleared first so keys from an earlier visit do not survive when the frame has no
            // entry for this page.
            State.Clear();
            FrameState fs = AppStateManager.Current.GetFrameState(this);
            if (fs.PageStates.ContainsKey(pageKey))
            {

                foreach (KeyValuePair<string, object> v in fs.PageStates[pageKey])
                {
                    State.Add(v.Key, v.Value);
                }
            }

            // The first visit decides between restoring saved state and loading fresh. Later
            // visits either recreate the logic on New or refresh the one already held.
            if (_newInstance)
            {
                // Test the Logic state serialization
                if (XamarinFormsApplicationBase.Current.IsDebugMode)
                {
                    // In debug mode only, a throwaway logic is created, its state is saved,
                    // written with DataContractSerializer into memory, read back and loaded into a
                    // second fresh logic. Each stage wraps failures in
                    // ViewLogicStateSerializationException naming that stage. This page's own
                    // Logic is not touched.
                    try
                    {
                        Dictionary<string, object> testState = new Dictionary<string, object>();
                        MemoryStream mem = new MemoryStream();
                        ViewLogicBase tempViewLogic = null;
                        try
                        {
                            tempViewLogic = this.CreateViewLogic();
                            tempViewLogic.Initialize();
                            tempViewLogic.SaveState(testState);
                        }
                        catch (Exception exc)
                        {
                            if (tempViewLogic != null)
                            {
                                throw new ViewLogicStateSerializationException(string.Format("Error while retrieving state of VL '{0}'.", tempViewLogic.GetType().Name), exc);
                            }
                            else
                            {
                                throw new ViewLogicStateSerializationException("Error while creating VL.", exc);
                            }
                        }
                        try
                        {
                            // Dictionary values are typed as object, so every concrete value type
                            // must appear in the application's KnownTypes for the write to
                            // succeed.
                            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(testState.GetType(), MobileApplicationBase.Current.KnownTypes);
                            serializer.WriteObject(mem, testState);
                            mem.Flush();
                            // Rewinds the stream so ReadObject starts at the first byte written.
                            mem.Seek(0, SeekOrigin.Begin);
                        }
                        catch (Exception exc)
                        {
                            throw new ViewLogicStateSerializationException(string.Format("Error while serializing state of VL '{0}'.", tempViewLogic.GetType().Name), exc);
                        }
                        try
                        {
                            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(testState.GetType(), MobileApplicationBase.Current.KnownTypes);
                            // The as-cast yields null when the stream holds some other type, and
                            // that case is turned into an exception.
                            testState = serializer.ReadObject(mem) as Dictionary<string, object>;
                            if (testState == null)
                            {
                                throw new Exception("State did not deserialize into Dictionary<string, object>.");
                            }
                        }
                        catch (Exception exc)
                        {
                            throw new ViewLogicStateSerializationException(string.Format("Error while deserializing state of VL '{0}'.", tempViewLogic.GetType().Name), exc);
                        }
                        try
                        {
                            tempViewLogic = this.CreateViewLogic();
                            tempViewLogic.Initialize();
                            tempViewLogic.LoadState(testState);
                        }
                        catch (Exception exc)
                        {
                            throw new ViewLogicStateSerializationException(string.Format("Error while restoring state of VL '{0}'.", tempViewLogic.GetType().Name), exc);
                        }
                    }
                    catch (ViewLogicStateSerializationException)
                    {
                        // The test exception is swallowed, and the debugger breaks only when one
                        // is attached, so navigation continues either way.
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            System.Diagnostics.Debugger.Break();
                        }
                    }
                }

                // do data loading
                if ((e.NavigationMode == NavigationMode.Back) && State.ContainsKey(this.GetType().FullName) && State[this.GetType().FullName].Equals("Saved"))
                {
                    // restore parameters from state
                    Logic = this.CreateViewLogic();
                    // Restore path: the callback is set before LoadState and RefreshDataAsync, so
                    // any view request raised during the refresh reaches this page.
                    // RefreshDataAsync is used instead of LoadDataAsync because parameters come
                    // from the saved state.
                    Logic.Initialize();
                    Logic.ViewActionRequestTarget = this.Logic_ViewActionRequested;
                    Logic.LoadState(State);
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    await Logic.RefreshDataAsync();

                    Logic.EnableDisable();
                }
                else
                {
                    // no previous data, load data new
                    Logic = this.CreateViewLogic();
                    Logic.Initialize();
                    Logic.ViewActionRequestTarget = this.Logic_ViewActionRequested;
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    // In this first-visit branch only New navigation loads data. Other modes
                    // without a "Saved" marker get an initialized logic with no load call.
                    if (e.NavigationMode == NavigationMode.New)
                    {
                        if (e.Parameter is string)
                        {
                            string inputstring = (string)e.Parameter;
                            // Example "id=5&name=a=b": "name=a=b" gives key "name" and value
                            // Substring(5) = "a=b", so values may contain '='. Items without '='
                            // are skipped, keys and values are trimmed, and keys not already in
                            // Logic.Parameters are ignored.
                            string[] splitted = inputstring.Split('&');
                            foreach (string item in splitted)
                            {
                                string[] parts = item.Split('=');
                                if (parts.Length > 1)
                                {
                                    string key = parts[0];
                                    string value = item.Substring(key.Length + 1);
                                    key = key.Trim();
                                    value = value.Trim();
                                    if (Logic.Parameters.ContainsKey(key))
                                    {
                                        Logic.Parameters[key] = value;
                                    }
                                }
                            }
                        }
                        await Logic.LoadDataAsync();
                        Logic.EnableDisable();
                    }
                }
                // Later navigations take the else branch below.
                _newInstance = false;
            }
            else
            {
                // A New navigation on a reused page discards the old logic and parses the
                // parameter string the same way as the first-visit path.
                if (e.NavigationMode == NavigationMode.New)
                {
                    // no previous data, load data new
                    Logic = this.CreateViewLogic();
                    Logic.Initialize();
                    Logic.ViewActionRequestTarget = this.Logic_ViewActionRequested;
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    if (e.Parameter is string)
                    {
                        string inputstring = (string)e.Parameter;
                        string[] splitted = inputstring.Split('&');
                        foreach (string item in splitted)
                        {
                            string[] parts = item.Split('=');
                            if (parts.Length > 1)
                            {
                                string key = parts[0];
                                string value = item.Substring(key.Length + 1);
                                key = key.Trim();
                                value = value.Trim();
                                if (Logic.Parameters.ContainsKey(key))
                                {
                                    Logic.Parameters[key] = value;
                                }
                            }
                        }
                    }
                    await Logic.LoadDataAsync();
                    Logic.EnableDisable();
                }
                else
                {
                    // just returned from DetailPage
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    Logic.ViewActionRequestTarget = this.Logic_ViewActionRequested;
                    // The existing logic is kept; the callback detached in OnNavigatedFrom is
                    // reattached and the data refreshed.
                    await Logic.RefreshDataAsync();
                    Logic.EnableDisable();
                }
            }


            // Binding happens only after the logic is loaded or refreshed, and NavigatedTo is
            // signalled last.
            this.BindingContext = Logic;
            Logic.NavigatedTo(e.NavigationMode == NavigationMode.Back);
        }

        /// <summary>
        /// Adapter assigned to Logic.ViewActionRequestTarget so requests from the logic reach the
        /// overridable handler.
        /// </summary>
        private async Task Logic_ViewActionRequested(ViewRequestArgs e)
        {
            await OnViewActionRequested(e);
        }

        /// <summary>
        /// Dispatches on the runtime type of the request. Unmatched types leave Handled untouched,
        /// and message boxes report back through Result.
        /// </summary>
        protected async virtual Task OnViewActionRequested(ViewRequestArgs e)
        {
            if (e is NavigateBackRequestArgs)
            {
                // The logic's bag is published to the application so the next page's logic picks
                // it up in OnNavigatedTo.
                XamarinFormsApplicationBase.Current.CommunicationBag = this.Logic.CommunicationBag;
                await NavigateBackAsync();
                e.Handled = true;
            }
            else if (e is NavigateToRequestArgs)
            {
                XamarinFormsApplicationBase.Current.CommunicationBag = this.Logic.CommunicationBag;
                NavigateToRequestArgs ntra = (NavigateToRequestArgs)e;
                await NavigateToAsync(ntra.ViewID, ntra.Parameters);
                e.Handled = true;
            }
            else if (e is ShowDetailPageArgs)
            {
                // unlike navigating back, this call does not return to this.Logic, so it must be handled here
                ShowDetailPageArgs sdpa = (ShowDetailPageArgs)e;

                // Resolves the page type, builds the parameter string, instantiates the page, lets
                // the current detail page veto leaving as a back navigation, disposes the old
                // Detail, then installs a new NavigationFrame around the target.
                try
                {
                    StringBuilder param = new StringBuilder();
                    Type targetPageType = await XamarinFormsApplicationBase.Current.FindViewTypeByID(sdpa.ViewID, this.GetType().GetTypeInfo().Assembly);
                    if (targetPageType == null)
                    {
                        throw new ArgumentException("Could not obtain PageType from viewid");
                    }

                    // build a param in the way it can be handled by Page.OnNavigatedTo
                    param.Append(string.Empty);
                    if (sdpa.Parameters != null)
                    {
                        // Example {a:1, b:2} gives "a=1&b=2"; the separator is skipped after the
                        // last key.
                        string lastkey = sdpa.Parameters.Keys.LastOrDefault();
                        foreach (var item in sdpa.Parameters)
                        {
                            param.Append(item.Key + "=" + item.Value);
                            if (item.Key != lastkey)
                            {
                                param.Append("&");
                            }
                        }
                    }

                    // Needs a parameterless constructor. A non-Page type yields null, and the page
                    // is then not shown.
                    Page targetpage = Activator.CreateInstance(targetPageType) as Page;

                    if (targetpage == null)
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            System.Diagnostics.Debugger.Break();
                        }
                    }

                    if (targetpage != null)
                    {
                        Page currentPage = ((this.Detail as INavigationService)?.CurrentPage);
                        if (currentPage != null && currentPage is INavigatable)
                        {
                            INavigatable detailpage = currentPage as INavigatable;
                            NavigatingCancelEventArgs ncea = new NavigatingCancelEventArgs() { NavigationMode = NavigationMode.Back, Cancel = false };
                            await detailpage.NavigatingFromAsync(ncea);
                            // A veto returns before Handled is set and keeps the current detail.
                            if (ncea.Cancel)
                                return;
                            await detailpage.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.Back, null));
                        }

                        if (this.Detail != null && this.Detail is IDisposable)
                        {
                            (this.Detail as IDisposable).Dispose();
                        }

                        // The frame name is the logic's VLName with "_DetailFrame" appended.
                        NavigationFrame nframe = new NavigationFrame(this.Logic.VLName + "_DetailFrame", targetpage);

                        if (targetpage is INavigatable)
                        {
                            // The target's NavigatedToAsync runs as a New navigation before the
                            // frame becomes Detail, so its logic is created and loaded with the
                            // parsed parameters first.
                            await ((INavigatable)targetpage).NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, param.ToString()));
                        }

                        if (BarTextColor.HasValue)
                        {
                            nframe.BarTextColor = BarTextColor.Value;
                        }
                        if (BarBackColor.HasValue)
                        {
                            nframe.BarBackgroundColor = BarBackColor.Value;
                        }
                        // Pointing NavigationService at the new frame makes NavigateToAsync and
                        // NavigateBackAsync act inside the detail pane.
                        NavigationService = nframe;
                        this.Detail = nframe;
                    }
                }
                catch (Exception)
                {
                    // Any failure is swallowed, breaking into the debugger only when one is
                    // attached, and Handled is still set below.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                e.Handled = true;
            }
            else if (e is MessageBoxRequestArgs)
            {
                MessageBoxRequestArgs mba = (MessageBoxRequestArgs)e;

                // DisplayAlert returns true for the accept button, which is mapped to Ok or Yes.
                if (mba.Buttons == MessageButton.Ok)
                {
                    await this.DisplayAlert(mba.Caption, mba.Text, "Ok");
                    mba.Result = MessageResult.Ok;
                }
                else if (mba.Buttons == MessageButton.OkCancel)
                {
                    if (await this.DisplayAlert(mba.Caption, mba.Text, "Ok", "Cancel"))
                    {
                        mba.Result = MessageResult.Ok;
                    }
                    else
                    {
                        mba.Result = MessageResult.Cancel;
                    }
                }
                else if (mba.Buttons == MessageButton.YesNo)
                {
                    if (await this.DisplayAlert(mba.Caption, mba.Text, "Yes", "No"))
                    {
                        mba.Result = MessageResult.Yes;
                    }
                    else
                    {
                        mba.Result = MessageResult.No;
                    }
                }
                else if (mba.Buttons == MessageButton.YesNoCancel)
                {
                    throw new NotImplementedException("Only two button versions are available under Xamarin Forms.");
                }
            }
        }

        /// <summary>
        /// Reads the first constructor argument of ViewRegistrationAttribute on the runtime type
        /// through CustomAttributeData, without instantiating the attribute. Returns null when the
        /// attribute is absent.
        /// </summary>
        public string GetViewID()
        {

            string result = null;
            // read the viewid from the view attribute
            CustomAttributeData idAttsDat = this.GetType().GetTypeInfo().CustomAttributes.AsEnumerable().FirstOrDefault(x => x.AttributeType.Equals(typeof(ViewRegistrationAttribute)));
            if (idAttsDat != null)
            {
                result = idAttsDat.ConstructorArguments[0].Value.ToString();
            }
            return result;
        }

        public string GetStringTranslation(string stringName, string defaultText)
        {
            // Example: view ID "Main" and name "Title" give the key "Main_Title"; without an
            // attribute the key becomes "_Title".
            return XamarinFormsApplicationBase.Current.GetStringTranslation($"{GetViewID()}_{stringName}", defaultText);
        }

        /// <summary>
        /// The view type is searched for in this page's assembly, the "key=value&amp;..." string is
        /// built as in the detail path, and the navigation goes through NavigationService. Failures
        /// are swallowed, with a debugger break when one is attached.
        /// </summary>
        protected async Task NavigateToAsync(string viewid, Dictionary<string, string> parameters)
        {
            try
            {
                StringBuilder param = new StringBuilder();
                Type targetPageType = await XamarinFormsApplicationBase.Current.FindViewTypeByID(viewid, GetType().GetTypeInfo().Assembly);
                if (targetPageType == null)
                {
                    throw new ArgumentException("Could not obtain PageType from viewid");
                }
                // build a param in the way it can be handled by Page.OnNavigatedTo
                param.Append(string.Empty);
                if (parameters != null)
                {
                    string lastkey = parameters.Keys.LastOrDefault();
                    foreach (var item in parameters)
                    {
                        param.Append($"{item.Key}={item.Value}");
                        if (item.Key != lastkey)
                        {
                            param.Append("&");
                        }
                    }
                }
                await NavigationService.NavigateAsync(targetPageType, param.ToString());
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }

        }
        protected async Task NavigateBackAsync()
        {
            // Does nothing when there is no history to return to.
            if (NavigationService.CanGoBack)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public string Name { get; set; }
        /// <summary>
        /// Reports true when Detail is missing or is not a navigation service. In that case
        /// GoBackAsync returns false instead of throwing.
        /// </summary>
        public bool CanGoBack { get { return Detail == null || !(Detail is INavigationService) || (Detail as INavigationService).CanGoBack; } }
        public bool SetNavigationState(string state) { return Detail == null || !(Detail is INavigationService) || (Detail as INavigationService).SetNavigationState(state); }
        public string GetNavigationState()
        {
            if (Detail != null && Detail is INavigationService)
            {
                return (Detail as INavigationService).GetNavigationState();
            }
            return null;
        }
        public async Task<bool> GoBackAsync()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("Cannot navigate back, no page in navigation history.");
            }
            // Returns false when Detail cannot navigate; otherwise it returns the detail's own
            // result.
            return (Detail is INavigationService && (await (Detail as INavigationService).GoBackAsync()));
        }
        public Task<bool> NavigateAsync(Type targetPageType)
        {
            return NavigateAsync(targetPageType, string.Empty);
        }
        public async Task<bool> NavigateAsync(Type targetPageType, string parameter)
        {
            // Returns false without navigating when Detail is not a navigation service.
            return ((Detail is INavigationService) && (await (Detail as INavigationService).NavigateAsync(targetPageType, parameter)));           
        }

        public Page CurrentPage
        {
            get
            {
                // Returns the detail frame's current page, or null when Detail cannot navigate.
                if (Detail is INavigationService)
                {
                    return (Detail as INavigationService).CurrentPage;
                }
                return null;
            }
        }

    }
}
