/*
 * A Xamarin.Forms tabbed page that creates a view-logic object and makes it the page's binding
 * context. It forwards navigation events only to child tabs that have already been loaded. On
 * arrival, it copies the page's saved entry from the frame state into a local dictionary, then
 * creates a new logic or reuses the current one. It applies query-style parameters before data
 * loads. Tabs are added when the logic asks for them, and each tab keeps its own communication
 * bag. On leaving, the logic saves state back into the frame state under the page type's full
 * name, and on back navigation the navigation-frame children are popped, removed and disposed.
 */
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
    public abstract class TabbedPageBase : TabbedPage, INavigatable
    {
        public TabbedPageBase() : base()
        {
            // True until the first OnNavigatedTo completes; that first call builds the logic and,
            // in debug mode, runs the state round-trip check once for this instance.
            this._newInstance = true;
            this.NavigationCacheMode = NavigationCacheMode.Enabled;
        }

        /// <summary>
        /// Tabs added through AddTabRequestArgs, keyed by TabID. The navigation methods use it to
        /// decide whether a child page is Loaded before forwarding events to it.
        /// </summary>
        private Dictionary<string, Tab> _tabs = new Dictionary<string, Tab>();
        protected virtual ViewLogicBase? Logic { get; set; }
        /// <summary>
        /// Refilled from the frame state on every NavigatedTo and written back on NavigatedFrom.
        /// Besides the logic's own entries, it holds a "Saved" marker under the page type's full
        /// name.
        /// </summary>
        private Dictionary<string, object> _state = new Dictionary<string, object>();
        private bool _newInstance;

        #region Overrides of VisualElement

        /// <summary>Raises the SizeAllocated event.</summary>
        /// <param name="width">A double giving the width allocated to this element.</param>
        /// <param name="height">A double giving the height allocated to this element.</param>
        protected override async void OnSizeAllocated(double width, double height)
        {
            // The base allocation runs first; the orientation check is then awaited only when an
            // application instance exists.
            base.OnSizeAllocated(width, height);
            if (XamarinFormsApplicationBase.Current != null)
            {
                await XamarinFormsApplicationBase.Current.CheckScreenOrientationAsync();
            }
        }

        #endregion

        /// <summary>
        /// Override to return Viewlogic of your View.
        /// </summary>
        /// <returns>The created ViewLogic</returns>
        protected virtual ViewLogicBase? CreateViewLogic()
        {
            // Subclasses must override this, because OnNavigatedTo calls Initialize on the result
            // without checking for null.
            return null;
        }

        public INavigationService? NavigationService { get; set; }

        public NavigationCacheMode NavigationCacheMode { get; set; }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            // FirstOrDefault over the dictionary yields a default pair whose Value is null when
            // nothing matches, so pages that were not added as tabs are ignored here.
            var selectedtab = _tabs.FirstOrDefault(x => x.Value.Page == this.CurrentPage).Value;

            // Only delay-loaded tabs arrive here with Loaded false. Their first selection sends a
            // New navigation with the parameter string stored when the tab was added. Setting
            // Loaded afterwards makes this happen once per tab.
            if (selectedtab != null && !selectedtab.Loaded)
            {
                //Reassigning Communicationbag just to be safe
                XamarinFormsApplicationBase.Current.CommunicationBag = selectedtab.CommunicationBag;
                if (selectedtab.Page is INavigatable)
                {
                    // ReSharper disable once SuspiciousTypeConversion.Global
                    INavigatable? tabpage = selectedtab.Page as INavigatable;
                    tabpage.NavigationService = this.NavigationService;
                    // The returned task is not awaited, so Loaded is set while the tab's
                    // navigation may still be running.
                    tabpage.NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, selectedtab.Parameters));
                }

                selectedtab.Loaded = true;
            }
        }

        public void SaveState()
        {
            // Does nothing until a logic has been created by OnNavigatedTo.
            if (Logic != null)
            {
                Logic.SaveState(State);
            }
        }

        /// <summary>
        /// Returns the same dictionary instance as _state, so subclasses write directly into what
        /// OnNavigatedFrom copies into the frame state.
        /// </summary>
        protected Dictionary<string, object> State
        {
            get
            {
                return _state;
            }
        }

        public async Task NavigatingFromAsync(NavigatingCancelEventArgs e)
        {
            await OnNavigatingFrom(e);
        }

        protected virtual async Task OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Only tabs whose Tab entry is Loaded get the event. A delay-loaded tab that was never
            // selected never saw NavigatedTo, so it is skipped. All tabs share the same args
            // object, and the loop continues even if one of them sets Cancel.
            var tabs = this.Children.Where(x => x is INavigatable).Cast<INavigatable>();
            foreach (var tab in tabs)
            {
                var viewtab = _tabs.Values.FirstOrDefault(x => x.Page == tab);
                if (viewtab != null && viewtab.Loaded)
                    await tab.NavigatingFromAsync(e);
            }

            // The logic decides whether leaving is allowed; Logic must be non-null here. A false
            // result cancels and returns before the communication bag is published.
            if (!await this.Logic.NavigatingFromAsync(e.NavigationMode == NavigationMode.Back))
            {
                e.Cancel = true;
                return;
            }

            // Publishes the logic's bag on the application so the next page's OnNavigatedTo can
            // pick it up.
            XamarinFormsApplicationBase.Current.CommunicationBag = this.Logic.CommunicationBag;
        }

        public async Task NavigatedFromAsync(NavigationEventArgs e)
        {
            // Tabs receive the event before this page's own OnNavigatedFrom. On Back, that method
            // removes and disposes the navigation-frame children, so this order lets them see the
            // event first.
            var tabs = this.Children.Where(x => x is INavigatable).Cast<INavigatable>();
            foreach (var tab in tabs)
            {
                var viewtab = _tabs.Values.FirstOrDefault(x => x.Page == tab);
                if (viewtab != null && viewtab.Loaded)
                    await tab.NavigatedFromAsync(e);
            }

            await OnNavigatedFrom(e);
        }

        protected virtual async Task OnNavigatedFrom(NavigationEventArgs e)
        {
            //Save ViewID for navigating back
            XamarinFormsApplicationBase.Current.LastViewID = GetViewID();
            if (this.Logic != null)
            {
                this.Logic.NavigatedFrom(e.NavigationMode == NavigationMode.Back);
                if (e.NavigationMode != NavigationMode.Back)
                {
                    // The "Saved" marker tells a later Back arrival to rebuild the logic through
                    // LoadState. Leaving by Back stores an empty string instead, so
                    // Equals("Saved") fails next time and a fresh logic is built.
                    State[this.GetType().FullName] = "Saved";
                    this.Logic.SaveState(this.State);
                }
                else
                {
                    State[this.GetType().FullName] = "";
                }
                // Detached so that requests the logic raises while this page is not shown no
                // longer reach OnViewActionRequested.
                this.Logic.ViewActionRequestTarget = null;
            }

            var viewStringID = this.GetType().FullName;
            var framestate = AppStateManager.Current.GetFrameState(NavigationService);
            // An existing entry for this page type is cleared and refilled rather than replaced,
            // so each save overwrites the previous one.
            if (framestate.PageStates.ContainsKey(viewStringID))
                framestate.PageStates[viewStringID].Clear();
            else
                framestate.PageStates[viewStringID] = new Dictionary<string, object>();

            foreach (var item in State)
            {
                framestate.PageStates[viewStringID].Add(item.Key, item.Value);
            }


            // Runs only when this page is leaving by Back. ToList is required because Children is
            // modified inside the loop. PopAsync removes one page from a frame that can go back
            // before the frame is removed and disposed.
            if (e.NavigationMode == NavigationMode.Back)
            {
                foreach (NavigationFrame tabpage in this.Children.Where(x => x is NavigationFrame).Cast<NavigationFrame>().ToList())
                {
                    if (tabpage.CanGoBack)
                        await tabpage.Navigation.PopAsync();
                    this.Children.Remove(tabpage);
                    tabpage.Dispose();
                }
            }
        }


        public async Task NavigatedToAsync(NavigationEventArgs e)
        {
            // Loaded tabs get the event before this page's OnNavigatedTo, so they run before the
            // page's logic is created or refreshed.
            var tabs = this.Children.Where(x => x is INavigatable).Cast<INavigatable>();
            foreach (var tab in tabs)
            {
                var viewtab = _tabs.Values.FirstOrDefault(x => x.Page == tab);
                if (viewtab != null && viewtab.Loaded)
                    await tab.NavigatedToAsync(e);
            }
            await OnNavigatedTo(e);
        }

        protected virtual async Task OnNavigatedTo(NavigationEventArgs e)
        {
            var viewStringID = this.GetType().FullName;
            // Cleared first so keys from an earlier visit don't survive. For a page type with a
            // saved entry, this brings back the "Saved" marker checked below.
            State.Clear();
            var framestate = AppStateManager.Current.GetFrameState(NavigationService);
            if (framestate.PageStates.ContainsKey(viewStringID))
                foreach (KeyValuePair<string, object> stateitem in framestate.PageStates[viewStringID])
                    State.Add(stateitem.Key, stateitem.Value);

            //Check if a new logic needs to be created and its content loaded
            if (_newInstance)
            {
                // This debug-only check builds a throwaway logic, saves its state, serializes it
                // with DataContractSerializer and the app's known types, then deserializes it. It
                // loads the result into a second throwaway logic. Failures become
                // ViewLogicStateSerializationException, which breaks into an attached debugger;
                // neither logic is assigned to this.Logic.
                if (XamarinFormsApplicationBase.Current.IsDebugMode)
                {
                    try
                    {
                        var state = new Dictionary<string, object>();
                        var ms = new MemoryStream();

                        ViewLogicBase? logic = null;
                        try
                        {
                            logic = this.CreateViewLogic();
                            logic.Initialize();
                            logic.SaveState(state);

                        }
                        catch (Exception ex)
                        {
                            // A null logic means CreateViewLogic or its result failed, while a
                            // non-null logic means Initialize or SaveState threw; the two messages
                            // separate those cases.
                            if (logic != null)
                                throw new ViewLogicStateSerializationException(String.Format("Error while retrieving state of VL '{0}'.", logic.GetType().Name), ex);
                            else
                                throw new ViewLogicStateSerializationException("Error while creating VL.", ex);
                        }


                        try
                        {
                            var ser = new DataContractSerializer(state.GetType(), MobileApplicationBase.Current.KnownTypes);
                            ser.WriteObject(ms, state);
                            ms.Flush();
                            // Rewinds the stream so that ReadObject below reads from the start of
                            // what was just written.
                            ms.Seek(0, SeekOrigin.Begin);
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException(String.Format("Error while serializing state of VL '{0}'.", logic?.GetType().Name), ex);
                        }


                        try
                        {
                            var ser = new DataContractSerializer(state.GetType(), MobileApplicationBase.Current.KnownTypes);
                            // The as-cast yields null for any other type; that null is turned into
                            // an exception so it is reported as a deserialization failure.
                            state = ser.ReadObject(ms) as Dictionary<string, object>;
                            if (state == null)
                                throw new Exception("State did not deserialize into Dictionary<string, object>.");
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException(String.Format("Error while deserializing state of VL '{0}'.", logic?.GetType().Name), ex);
                        }

                        try
                        {
                            logic = this.CreateViewLogic();
                            logic.Initialize();
                            logic.LoadState(state);
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException(String.Format("Error while restoring state of VL '{0}'.", logic?.GetType().Name), ex);
                        }
                    }
                    catch (ViewLogicStateSerializationException)
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }
                }

                // A Back arrival with the "Saved" marker restores the logic from State and calls
                // RefreshDataAsync instead of LoadDataAsync. The value is compared through
                // object.Equals, which resolves to string value equality.
                if (e.NavigationMode == NavigationMode.Back
                        && State.ContainsKey(this.GetType().FullName)
                        && State[this.GetType().FullName].Equals("Saved"))
                {
                    this.Logic = this.CreateViewLogic();
                    this.Logic.Initialize();
                    this.Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    this.Logic.LoadState(State);
                    this.Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    this.Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    await this.Logic.RefreshDataAsync();
                    this.Logic.EnableDisable();
                }
                else
                {
                    // Without a saved marker, a fresh logic is always created. Parameters are
                    // applied and data is loaded only for New; in any other mode the logic stays
                    // initialized but unloaded.
                    this.Logic = this.CreateViewLogic();
                    this.Logic.Initialize();
                    this.Logic.ViewActionRequestTarget = Logic_ViewActionRequested;

                    this.Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    this.Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;

                    if (e.NavigationMode == NavigationMode.New)
                    {
                        //Set given navigationsparameter into logic parameters, if they are of a known parameter name
                        if (e.Parameter is string)
                        {
                            var paramstr = (string)e.Parameter;
                            // The parameter string is split on '&'. Parts without '=' are skipped.
                            // The value is everything after the first '=', so "id=5&filter=a=b"
                            // gives id "5" and filter "a=b". Keys and values are trimmed, and only
                            // keys already present in Logic.Parameters are set.
                            foreach (var p in paramstr.Split(new[] { '&' }))
                            {
                                string key;
                                string value;
                                string[] tmp = p.Split(new[] { '=' });
                                if (tmp.Length > 1)
                                {
                                    key = tmp[0];
                                    value = p.Substring(key.Length + 1);
                                    key = key.Trim();
                                    value = value.Trim();
                                    if (this.Logic.Parameters.ContainsKey(key))
                                        this.Logic.Parameters[key] = value;
                                }
                            }
                        }
                        await this.Logic.LoadDataAsync();
                        this.Logic.EnableDisable();
                    }
                }
                // Later navigations to this instance take the else branch below and reuse or
                // replace the logic.
                _newInstance = false;
            }
            else
            {
                // On a reused instance, a New navigation replaces the previous logic entirely; any
                // other mode keeps it, reconnects it and refreshes its data.
                if (e.NavigationMode == NavigationMode.New)
                {
                    this.Logic = this.CreateViewLogic();
                    this.Logic.Initialize();
                    this.Logic.ViewActionRequestTarget = Logic_ViewActionRequested;

                    this.Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    this.Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;

                    //Set given navigationsparameter into logic parameters, if they are of a known parameter name
                    if (e.Parameter is string)
                    {
                        var paramstr = (string)e.Parameter;
                        foreach (var p in paramstr.Split(new[] { '&' }))
                        {
                            string key;
                            string value;
                            string[] tmp = p.Split(new[] { '=' });
                            if (tmp.Length > 1)
                            {
                                key = tmp[0];
                                value = p.Substring(key.Length + 1);
                                key = key.Trim();
                                value = value.Trim();
                                if (this.Logic.Parameters.ContainsKey(key))
                                    this.Logic.Parameters[key] = value;
                            }
                        }

                    }

                    await this.Logic.LoadDataAsync();
                    this.Logic.EnableDisable();

                }
                else
                {
                    //Save ViewID for navigating back
                    this.Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    this.Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    this.Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    await this.Logic.RefreshDataAsync();
                    this.Logic.EnableDisable();
                }
            }

            // The binding context is assigned only after the logic is ready. NavigatedTo is told
            // whether the arrival was a Back navigation.
            this.BindingContext = this.Logic;
            this.Logic.NavigatedTo(e.NavigationMode == NavigationMode.Back);
        }

        /// <summary>
        /// Assigned as the logic's ViewActionRequestTarget; it routes requests through the virtual
        /// method so subclasses can override handling.
        /// </summary>
        private async Task Logic_ViewActionRequested(ViewRequestArgs e)
        {
            await OnViewActionRequested(e);
        }

        protected virtual async Task OnViewActionRequested(ViewRequestArgs e)
        {
            // Handled is set only after the action completes. Message box requests never set
            // Handled.
            if (e is NavigateBackRequestArgs)
            {
                await this.NavigateBackAsync();
                e.Handled = true;
            }
            else if (e is NavigateToRequestArgs)
            {
                var nta = (NavigateToRequestArgs)e;
                await NavigateToAsync(nta.ViewID, nta.Parameters);
                e.Handled = true;
            }
            else if (e is AddTabRequestArgs)
            {
                var atea = (AddTabRequestArgs)e;
                {
                    try
                    {
                        var param = new System.Text.StringBuilder();
                        // A duplicate TabID returns from the whole method, so Handled stays unset
                        // for that request.
                        if (this._tabs.ContainsKey(atea.TabID))
                            return;
                        var viewtype = await XamarinFormsApplicationBase.Current.FindViewTypeByID(atea.ViewID, GetType().GetTypeInfo().Assembly);
                        if (viewtype == null)
                        {
                            throw new ArgumentException("Could not obtain PageType from viewid");
                        }
                        param.Append(string.Empty);
                        if (atea.Parameters != null)
                        {
                            // Keys are unique in the dictionary, so comparing against the last key
                            // puts '&' only between pairs: {a:"1", b:"2"} becomes "a=1&b=2".
                            string lastkey = atea.Parameters.Keys.LastOrDefault();
                            foreach (KeyValuePair<string, string> pair in atea.Parameters)
                            {
                                param.Append(pair.Key + "=" + pair.Value);
                                if (pair.Key != lastkey)
                                    param.Append("&");
                            }
                        }

                        // The view type needs a parameterless constructor; the as-cast gives null
                        // for a type that is not a Page, which only triggers a debugger break.
                        var newTabPage = Activator.CreateInstance(viewtype) as Page;
                        if (newTabPage == null)
                            if (System.Diagnostics.Debugger.IsAttached)
                                System.Diagnostics.Debugger.Break();

                        if (newTabPage != null)
                        {
                            if (atea.Caption != null)
                                newTabPage.Title = atea.Caption;
                            newTabPage.IconImageSource = ImageSource.FromFile(atea.Icon);
                            // Delayed loading applies only to INavigatable pages; any other page
                            // is marked Loaded at once, because it takes no navigation call.
                            var delayload = atea.DelayedLoad && newTabPage is INavigatable;
                            if (!delayload)
                            {
                                // The app's bag is set to the logic's bag before an immediate
                                // navigation so the new tab can read it. The same bag is stored in
                                // the Tab and reassigned when a delayed tab is first selected.
                                XamarinFormsApplicationBase.Current.CommunicationBag = Logic.CommunicationBag;
                                if (newTabPage is INavigatable)
                                {
                                    // ReSharper disable once SuspiciousTypeConversion.Global
                                    ((INavigatable)newTabPage).NavigationService = NavigationService;
                                    ((INavigatable)newTabPage).NavigatedToAsync(new NavigationEventArgs(NavigationMode.New, param.ToString()));
                                }
                            }

                            // The tab is recorded before it is added to Children, so
                            // OnCurrentPageChanged can find it if the add changes the selection.
                            this._tabs.Add(atea.TabID, new Tab() { Page = newTabPage, Parameters = param.ToString(), CommunicationBag = Logic.CommunicationBag, Loaded = !delayload });
                            this.Children.Add(newTabPage);
                        }
                    }
                    catch
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }
                }
                e.Handled = true;
            }
            else if (e is MessageBoxRequestArgs)
            {
                var mba = (MessageBoxRequestArgs)e;
                // Each supported button set maps to DisplayAlert with two or fewer buttons; the
                // bool answer becomes the first or second result.
                switch (mba.Buttons)
                {
                    case MessageButton.Ok:
                        {
                            await this.DisplayAlert(mba.Caption, mba.Text, "Ok");
                            mba.Result = MessageResult.Ok;
                        }
                        break;
                    case MessageButton.OkCancel:
                        {
                            var answer = await this.DisplayAlert(mba.Caption, mba.Text, "Ok", "Cancel");
                            if (answer)
                                mba.Result = MessageResult.Ok;
                            else
                                mba.Result = MessageResult.Cancel;
                        }
                        break;
                    case MessageButton.YesNo:
                        {
                            var answer = await this.DisplayAlert(mba.Caption, mba.Text, "Yes", "No");
                            if (answer)
                                mba.Result = MessageResult.Yes;
                            else
                                mba.Result = MessageResult.No;
                        }
                        break;
                    case MessageButton.YesNoCancel:
                        throw new NotImplementedException("Only two button versions are available under Xamarin Forms.");
                }
            }
        }

        public string? GetViewID()
        {
            string? toret = null;
            // The view ID is the first constructor argument of ViewRegistrationAttribute on the
            // concrete page type; it stays null when the attribute is absent.
            var atr = GetType().GetTypeInfo().CustomAttributes.AsEnumerable().FirstOrDefault(x => x.AttributeType.Equals(typeof(ViewRegistrationAttribute)));
            if (atr != null)
                toret = atr.ConstructorArguments[0].Value.ToString();
            return toret;
        }

        public string GetStringTranslation(string stringName, string defaultText)
        {
            // The translation key is built from the view ID and the string name. For example, view
            // ID "Orders" with "Title" gives "Orders_Title"; without a view ID, the null formats
            // as empty and the key is "_Title".
            return XamarinFormsApplicationBase.Current.GetStringTranslation(String.Format("{0}_{1}", GetViewID(), stringName), defaultText);
        }

        protected async Task NavigateToAsync(string viewid, Dictionary<string, string>? parameters)
        {
            try
            {
                var param = new System.Text.StringBuilder();
                // View types are looked up in the assembly of the concrete page type, not in this
                // base class's assembly.
                var viewtype = await XamarinFormsApplicationBase.Current.FindViewTypeByID(viewid, GetType().GetTypeInfo().Assembly);
                if (viewtype == null)
                {
                    throw new ArgumentException("Could not obtain PageType from viewid");
                }
                param.Append(string.Empty);
                if (parameters != null)
                {
                    string lastkey = parameters.Keys.LastOrDefault();
                    foreach (KeyValuePair<string, string> pair in parameters)
                    {
                        param.Append(String.Format("{0}={1}", pair.Key, pair.Value));
                        if (pair.Key != lastkey)
                            param.Append("&");
                    }
                }

                // The parameters travel as one "k=v&k2=v2" string, which OnNavigatedTo on the
                // target page parses back. Any failure above only breaks into an attached
                // debugger.
                await this.NavigationService.NavigateAsync(viewtype, param.ToString());
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
            }
        }

        protected async Task NavigateBackAsync()
        {
            // Does nothing when the navigation service has nothing to go back to.
            if (this.NavigationService.CanGoBack)
                await this.NavigationService.GoBackAsync();
        }

        #region Classes

        /// <summary>
        /// Per-tab record: Parameters and CommunicationBag are captured when the tab is added so
        /// that a delayed first navigation can replay them. Loaded guards both that replay and the
        /// forwarding of events.
        /// </summary>
        private class Tab
        {
            public Page Page { get; set; }
            public string Parameters { get; set; }
            public object CommunicationBag { get; set; }

            public bool Loaded { get; set; }
        }
        #endregion
    }
}
