/*
 * Runs a master-detail page that pairs a view-logic object with page navigation and keeps its
 * detail area in a NavigationFrame. When the page is navigated to, it rebuilds its State
 * dictionary from the frame state that AppStateManager holds under the page type's full name. It
 * then creates or reuses the view logic, loads or refreshes it, and binds it as BindingContext.
 * When the page is navigated from, it saves the logic's state back there and records its view ID
 * for the next page. Requests raised by the logic through ViewActionRequestTarget become back or
 * forward navigation, a replaced detail frame, or an alert. Navigation-service calls are passed on
 * to Detail when Detail implements INavigationService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Mobile;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
    public abstract class MasterDetailPageBase : MasterDetailPage, INavigationService
    {

        /// <summary>
        /// True until the first OnNavigatedTo has run; it separates the first visit (logic built,
        /// debug check, possible restore) from later visits to the same instance.
        /// </summary>
        bool _newInstance;
        /// <summary>
        /// Per-page state bag, refilled from the frame state on every navigation to the page and
        /// copied back on navigation away; the entry keyed by the type's full name holds the
        /// "Saved" marker.
        /// </summary>
        Dictionary<string, object> _state = new Dictionary<string, object>();

        public MasterDetailPageBase()
        {
            Name = "RootFrame";
            _newInstance = true;
            NavigationCacheMode = NavigationCacheMode.Enabled;
        }

        /// <summary>
        /// async void, so the orientation check runs after base layout and any exception from it is
        /// not returned to the caller; skipped while no application instance exists.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (XamarinFormsApplicationBase.Current != null)
            {
                await XamarinFormsApplicationBase.Current.CheckScreenOrientationAsync();
            }
        }


        public Color? BarTextColor { get; set; }
        public Color? BarBackColor { get; set; }

        protected virtual ViewLogicBase Logic { get; set; }
        /// <summary>
        /// Every path that builds logic calls members on this result, and the debug check calls it
        /// twice, so derived pages override it to supply their logic.
        /// </summary>
        protected virtual ViewLogicBase CreateViewLogic()
        {
            return null;
        }

        /// <summary>
        /// Replaced by the new detail frame when a detail page is shown; NavigateToAsync and
        /// NavigateBackAsync both go through it.
        /// </summary>
        public INavigationService NavigationService { get; set; }
        public NavigationCacheMode NavigationCacheMode { get; set; }

        /// <summary>
        /// Writes the logic's state into State only; unlike OnNavigatedFrom nothing is copied to
        /// the frame state, and nothing happens before logic exists.
        /// </summary>
        public void SaveState()
        {
            if (Logic != null)
            {
                Logic.SaveState(State);
            }
        }


        protected Dictionary<string, object> State
        {
            get { return _state; }
        }

        /// <summary>
        /// Public wrappers that forward to the overridable handlers, so derived pages can change
        /// the behavior without changing the callers.
        /// </summary>
        public async System.Threading.Tasks.Task NavigatingFromAsync(NavigatingCancelEventArgs e)
        {
            await OnNavigatingFrom(e);
        }

        protected virtual async Task OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // The logic decides whether leaving is allowed, with true meaning back navigation; a
            // false answer sets Cancel, which GoBackAsync and the detail-page switch check before
            // going on.
            if (!await Logic.NavigatingFromAsync(e.NavigationMode == NavigationMode.Back))
            {
                e.Cancel = true;
            }
        }

        public async Task NavigatedFromAsync(NavigationEventArgs e)
        {
            await OnNavigatedFrom(e);
        }
        protected virtual async Task OnNavigatedFrom(NavigationEventArgs e)
        {
            // Recorded here so the next page's OnNavigatedTo can pass it to its logic as
            // NavigatedFromView.
            XamarinFormsApplicationBase.Current.LastViewID = GetViewID();
            if (Logic != null)
            {
                Logic.NavigatedFrom(e.NavigationMode == NavigationMode.Back);
                // Forward navigation marks the state "Saved" so a later back navigation restores
                // it; back navigation blanks the marker, so the next visit builds fresh logic
                // instead.
                if (e.NavigationMode != NavigationMode.Back)
                {
                    State[GetType().FullName] = "Saved";
                    Logic.SaveState(State);
                }
                else
                {
                    State[GetType().FullName] = "";
                }
                // Every OnNavigatedTo path sets the callback again.
                Logic.ViewActionRequestTarget = null;

            }
            string state = GetType().FullName;
            FrameState framestate = AppStateManager.Current.GetFrameState(this);

            // The existing entry is cleared and refilled rather than replaced, so afterwards it
            // holds exactly the keys of State.
            if (framestate.PageStates.ContainsKey(state))
            {
                framestate.PageStates[state].Clear();
            }
            else
            {
                framestate.PageStates[state] = new Dictionary<string, object>();
            }
            foreach (KeyValuePair<string, object> value in State)
            {
                framestate.PageStates[state].Add(value.Key, value.Value);
            }

        }

        public async Task NavigatedToAsync(NavigationEventArgs e)
        {
            await OnNavigatedTo(e);
        }

        protected virtual async Task OnNavigatedTo(NavigationEventArgs e)
        {

            // State now holds what the last OnNavigatedFrom of this page type copied out,
            // including the "Saved" marker, or nothing on a first visit.
            string state = GetType().FullName;
            State.Clear();
            FrameState framestate = AppStateManager.Current.GetFrameState(this);
            if (framestate.PageStates.ContainsKey(state))
            {
                foreach (KeyValuePair<string, object> value in framestate.PageStates[state])
                {
                    State.Add(value.Key, value.Value);
                }
            }

            if (_newInstance)
            {
                // In debug mode the first visit checks that fresh logic state survives a
                // DataContractSerializer round trip: save, write to memory, read back, then load
                // into a second fresh logic. A failing step is wrapped in
                // ViewLogicStateSerializationException, which is caught below and only breaks into
                // an attached debugger; the checked objects are then dropped.
                if (XamarinFormsApplicationBase.Current.IsDebugMode)
                {
                    //check Datacontract and State
                    try
                    {
                        Dictionary<string, object> tempState = new Dictionary<string, object>();
                        MemoryStream tempStateData = new MemoryStream();
                        ViewLogicBase state1 = null;

                        try
                        {
                            state1 = CreateViewLogic();
                            state1.Initialize();
                            state1.SaveState(tempState);
                        }
                        catch (Exception ex)
                        {
                            //always use derived class name!
                            if (state1 != null)
                            {
                                throw new ViewLogicStateSerializationException(string.Format("Error while retrieving state of VL '{0}'.", state1.GetType().Name), ex);
                            }
                            else
                            {
                                throw new ViewLogicStateSerializationException(string.Format("Error while creating VL."), ex);
                            }
                        }
                        try
                        {
                            // KnownTypes lets the serializer handle the object values in the
                            // dictionary; the stream is rewound so the read below starts at its
                            // beginning.
                            DataContractSerializer serializer = new DataContractSerializer(tempState.GetType(), Mobile.MobileApplicationBase.Current.KnownTypes);
                            serializer.WriteObject(tempStateData, tempState);
                            tempStateData.Flush();
                            tempStateData.Seek(0, SeekOrigin.Begin);

                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException(string.Format("Error while serializing state of VL '{0}'.", state1.GetType().Name), ex);
                        }
                        try
                        {
                            DataContractSerializer serializer = new DataContractSerializer(tempState.GetType(), Mobile.MobileApplicationBase.Current.KnownTypes);
                            // 'as' gives null for any other root type, which is then raised so it
                            // is reported like a failed read.
                            tempState = serializer.ReadObject(tempStateData) as Dictionary<string, object>;
                            if (tempState == null)
                            {
                                throw new Exception("State did not deserialize into Dictionary<string, object>.");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException(string.Format("Error while deserializing state of VL '{0}'.", state1.GetType().Name), ex);
                        }

                        try
                        {
                            state1 = CreateViewLogic();
                            state1.Initialize();
                            state1.LoadState(tempState);
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException(string.Format("Error while restoring state of VL '{0}'.", state1.GetType().Name), ex);
                        }
                    }
                    catch (ViewLogicStateSerializationException)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                    }

                }

                // Back navigation to state marked "Saved" rebuilds the logic from State and
                // refreshes it; every other first visit builds fresh logic, which loads data only
                // for New navigation.
                if (e.NavigationMode == NavigationMode.Back && State.ContainsKey(GetType().FullName) && State[GetType().FullName].Equals("Saved"))
                {
                    Logic = CreateViewLogic();
                    Logic.Initialize();
                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    // LoadState runs after Initialize, and the callback and bag are set before
                    // RefreshDataAsync, so the refresh sees restored values.
                    Logic.LoadState(State);
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    await Logic.RefreshDataAsync();
                    Logic.EnableDisable();

                }
                else
                {
                    Logic = CreateViewLogic();
                    Logic.Initialize();
                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    if (e.NavigationMode == NavigationMode.New)
                    {
                        // The parameter is a query-like string: "id=5&name=a=b" splits into "id=5"
                        // and "name=a=b", the key is the text before the first '=' and the value
                        // all after it, so name gets "a=b". Both are trimmed, pieces without '='
                        // are skipped, and only keys already in Logic.Parameters are set.
                        if (e.Parameter is string)
                        {
                            var args = ((string)e.Parameter);

                            foreach (string pair in args.Split('&'))
                            {

                                string key, val;
                                string[] items = pair.Split('=');
                                if (items.Length > 1)
                                {
                                    key = items[0];
                                    val = pair.Substring(key.Length + 1);
                                    key = key.Trim();
                                    val = val.Trim();
                                    if (Logic.Parameters.ContainsKey(key))
                                        Logic.Parameters[key] = val;
                                }
                            }

                        }
                        // Data loads after the parameters are applied; a New navigation without a
                        // string parameter still loads.
                        await Logic.LoadDataAsync();
                        Logic.EnableDisable();
                    }
                }

                _newInstance = false;
            }
            else
            {
                // Later visits to the same instance: New navigation builds fresh logic and parses
                // parameters as above, while any other mode keeps the existing logic and refreshes
                // it with the current view ID and bag.
                if (e.NavigationMode == NavigationMode.New)
                {
                    Logic = CreateViewLogic();
                    Logic.Initialize();
                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    if (e.Parameter is string)
                    {
                        var args = ((string)e.Parameter);
                        foreach (string pair in args.Split('&'))
                        {

                            string key, val;
                            string[] items = pair.Split('=');
                            if (items.Length > 1)
                            {
                                key = items[0];
                                val = pair.Substring(key.Length + 1);
                                key = key.Trim();
                                val = val.Trim();
                                if (Logic.Parameters.ContainsKey(key))
                                    Logic.Parameters[key] = val;
                            }
                        }

                    }
                    await Logic.LoadDataAsync();
                    Logic.EnableDisable();

                }
                else
                {
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    await Logic.RefreshDataAsync();
                    Logic.EnableDisable();
                }
            }
            // Binding is set only after the logic is loaded or refreshed; the logic is then told
            // it is shown, with true for back navigation.
            BindingContext = Logic;
            Logic.NavigatedTo(e.NavigationMode == NavigationMode.Back);
        }

        /// <summary>
        /// Handed to the logic as ViewActionRequestTarget; it forwards to the overridable handler
        /// below.
        /// </summary>
        async Task Logic_ViewActionRequested(ViewRequestArgs e)
        {
            await OnViewActionRequested(e);
        }

        protected virtual async Task OnViewActionRequested(ViewRequestArgs e)
        {
            if (e is NavigateBackRequestArgs)
            {
                // The logic's bag is copied to the application before navigating, so the next
                // page's logic receives it in OnNavigatedTo.
                XamarinFormsApplicationBase.Current.CommunicationBag = Logic.CommunicationBag;
                await NavigateBackAsync();
                e.Handled = true;
            }
            else if (e is NavigateToRequestArgs)
            {
                XamarinFormsApplicationBase.Current.CommunicationBag = Logic.CommunicationBag;
                var args = e as NavigateToRequestArgs;
                await NavigateToAsync(args.ViewID, args.Parameters);
                e.Handled = true;
            }
            else if (e is ShowDetailPageArgs)
            {
                ShowDetailPageArgs detailpagerequest = e as ShowDetailPageArgs;
                try
                {

                    // Parameters become "key=value" pairs joined by '&', e.g. {a:1, b:2} gives
                    // "a=1&b=2"; a separator follows each key except the last one enumerated.
                    StringBuilder param = new StringBuilder();
                    var pagetype = await XamarinFormsApplicationBase.Current.FindViewTypeByID(detailpagerequest.ViewID, GetType().GetTypeInfo().Assembly);
                    if (pagetype == null)
                    {
                        throw new ArgumentException("Could not obtain PageType from viewid");
                    }
                    param.Append(string.Empty);
                    if (detailpagerequest.Parameters != null)
                    {
                        var lastkey = detailpagerequest.Parameters.Keys.LastOrDefault();
                        foreach (var pair in detailpagerequest.Parameters)
                        {
                            param.Append(pair.Key + "=" + pair.Value);
                            if (pair.Key != lastkey)
                            {
                                param.Append("&");
                            }
                        }
                    }


                    Page targetpage = System.Activator.CreateInstance(pagetype) as Page;
                    if (targetpage == null && Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    if (targetpage != null)
                    {
                        // The outgoing detail page is asked first, as a back navigation; if it
                        // cancels, the method returns before Handled is set and the old detail
                        // stays.
                        var currpage = (Detail as INavigationService)?.CurrentPage;
                        if (currpage != null && currpage is INavigatable)
                        {
                            INavigatable bubupage = currpage as INavigatable;
                            NavigatingCancelEventArgs args = new NavigatingCancelEventArgs() { NavigationMode = NavigationMode.Back, Cancel = false };
                            await bubupage.NavigatingFromAsync(args);
                            if (args.Cancel)
                            {
                                return;
                            }
                            await bubupage.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.Back, null));

                        }
                        // Disposing a NavigationFrame unregisters it from AppStateManager.
                        if (Detail != null && Detail is IDisposable)
                        {
                            (Detail as IDisposable).Dispose();
                        }

                        // The frame's constructor gives targetpage its NavigationService, so the
                        // page is wired before NavigatedToAsync hands it the parameter string.
                        var frame = new NavigationFrame(Logic.VLName + "_DetailFrame", targetpage);
                        if (targetpage is INavigatable)
                        {
                            await ((INavigatable)targetpage).NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, param.ToString()));
                        }
                        if (BarTextColor != null)
                        {
                            frame.BarTextColor = BarTextColor.Value;
                        }
                        if (BarBackColor != null)
                        {
                            frame.BarBackgroundColor = BarBackColor.Value;
                        }

                        // From here on NavigateToAsync and NavigateBackAsync act on this new
                        // detail frame.
                        NavigationService = frame;

                        Detail = frame;
                    }

                }
                catch
                {
                    // Lookup, creation and notification errors are swallowed here; Handled is
                    // still set below.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }

                e.Handled = true;

            }
            else if (e is MessageBoxRequestArgs)
            {
                MessageBoxRequestArgs mba = e as MessageBoxRequestArgs;

                // Alert buttons map onto MessageResult; only one- and two-button choices are
                // supported.
                if (mba.Buttons == MessageButton.Ok)
                {
                    await DisplayAlert(mba.Caption, mba.Text, "Ok");
                    mba.Result = MessageResult.Ok;

                }
                else if (mba.Buttons == MessageButton.OkCancel)
                {
                    if (await DisplayAlert(mba.Caption, mba.Text, "Ok", "Cancel"))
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
                    if (await DisplayAlert(mba.Caption, mba.Text, "Yes", "No"))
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
                    //Xamarin Forms alerts offer at most two buttons
                    throw new NotImplementedException("Only two button versions are available under Xamarin Forms.");
                }
            }

        }

        /// <summary>
        /// Returns the first constructor argument of the type's ViewRegistrationAttribute as text,
        /// or null when the type has none.
        /// </summary>
        public string GetViewID()
        {
            string result = null;
            var attr = GetType().GetTypeInfo().CustomAttributes.AsEnumerable().FirstOrDefault(x => x.AttributeType.Equals(typeof(ViewRegistrationAttribute)));
            if (attr != null)
            {
                result = attr.ConstructorArguments[0].Value.ToString();
            }
            return result;
        }

        public string GetStringTranslation(string stringName, string defaultText)
        {
            // Keys join view ID and name with '_': view "Main" and name "Title" look up
            // "Main_Title"; with no view ID the key is "_Title".
            return XamarinFormsApplicationBase.Current.GetStringTranslation(string.Format("{0}_{1}", GetViewID(), stringName), defaultText);
        }

        /// <summary>
        /// Resolves the view ID to a page type in this type's assembly and pushes it on
        /// NavigationService, building parameters as in the detail-page branch. Every failure, an
        /// unknown view ID included, is swallowed after an optional debugger break.
        /// </summary>
        protected async Task NavigateToAsync(string viewid, Dictionary<string, string> parameters)
        {
            try
            {
                StringBuilder param = new StringBuilder();
                var pagetype = await XamarinFormsApplicationBase.Current.FindViewTypeByID(viewid, GetType().GetTypeInfo().Assembly);
                if (pagetype == null)
                {
                    throw new ArgumentException("Could not obtain PageType from viewid");
                }
                param.Append(string.Empty);
                if (parameters != null)
                {
                    var lastkey = parameters.Keys.LastOrDefault();
                    foreach (var pair in parameters)
                    {
                        param.Append(string.Format("{0}={1}", pair.Key, pair.Value));
                        if (pair.Key != lastkey)
                        {
                            param.Append("&");
                        }
                    }
                }
                await NavigationService.NavigateAsync(pagetype, param.ToString());

            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        protected async Task NavigateBackAsync()
        {
            // Does nothing when going back is impossible, rather than letting GoBackAsync throw.
            if (NavigationService.CanGoBack)
            {

                await NavigationService.GoBackAsync();
            }
        }
        #region INavigationService Implementation

        public string Name { get; set; }

        public bool CanGoBack
        {
            get
            {
                // Reports true when Detail is missing or is not a navigation service, though
                // GoBackAsync then returns false without navigating.
                return Detail == null || !(Detail is INavigationService) || (Detail as INavigationService).CanGoBack;
            }
        }

        public bool SetNavigationState(string state)
        {
            // Same pattern: true unless Detail is a navigation service that rejects the state.
            return Detail == null || !(Detail is INavigationService) || (Detail as INavigationService).SetNavigationState(state);
        }

        public string GetNavigationState()
        {
            if (Detail != null && Detail is INavigationService)
            {
                return (Detail as INavigationService).GetNavigationState();
            }
            return null;
        }

        public async System.Threading.Tasks.Task<bool> GoBackAsync()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("Cannot navigate back, no page in navigation history.");
            }
            // False when Detail is not a navigation service; otherwise the detail frame's own
            // result.
            return Detail is INavigationService && (await (Detail as INavigationService).GoBackAsync());
        }

        public Task<bool> NavigateAsync(Type targetPageType)
        {
            return NavigateAsync(targetPageType, string.Empty);
        }

        public async System.Threading.Tasks.Task<bool> NavigateAsync(Type targetPageType, string parameter)
        {
            // Navigation happens only inside the detail frame; without one it returns false.
            return Detail is INavigationService && (await (Detail as INavigationService).NavigateAsync(targetPageType, parameter));
        }

        public Page CurrentPage
        {
            get
            {
                if (Detail is INavigationService)
                {
                    return (Detail as INavigationService).CurrentPage;
                }
                return null;
            }
        }

        #endregion

    }
}
