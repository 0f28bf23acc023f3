using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#if NETFX_CORE
using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Core;
using Windows.Foundation;
using Windows.UI.Xaml.Media;
#else
using Xamarin.Forms;
#endif
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.Serialization;
using Zendanix.Belmerel.Shared;

using Zendanix.Belmerel.Mobile;

namespace Zendanix.Belmerel.XF
{
    public abstract class CarouselPageBase : CarouselPage, INavigatable
    {
        private bool _newInstance;
        private Dictionary<string, object> _state = new Dictionary<string, object>();

        public CarouselPageBase()
        {
            _newInstance = true;
            NavigationCacheMode = NavigationCacheMode.Enabled;
        }

        protected virtual ViewLogicBase Logic { get; set; }
        protected virtual ViewLogicBase CreateViewLogic() { return null; }

        public INavigationService NavigationService { get; set; }
        public NavigationCacheMode NavigationCacheMode { get; set; }

        public void SaveState()
        {
            if (Logic != null)
            {
                Logic.SaveState(State);
            }
        }

        protected Dictionary<String, Object> State { get { return _state; } }

        public async Task NavigatingFromAsync(NavigatingCancelEventArgs e)
        {
            await OnNavigatingFrom(e);
        }
        protected virtual async Task OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (!await Logic.NavigatingFromAsync(e.NavigationMode == NavigationMode.Back))
            {
                e.Cancel = true;
            }
            XamarinFormsApplicationBase.Current.CommunicationBag = Logic.CommunicationBag;
        }

        public async Task NavigatedFromAsync(NavigationEventArgs e)
        {
            await OnNavigatedFrom(e);
        }
        protected virtual async Task OnNavigatedFrom(NavigationEventArgs e)
        {
            XamarinFormsApplicationBase.Current.LastViewID = GetViewID();

            if (Logic != null)
            {
                Logic.NavigatedFrom(e.NavigationMode == NavigationMode.Back);
                if (e.NavigationMode != NavigationMode.Back)
                {
                    // Logic_ViewActionRequested will not be called because Logic has navigated away
                    State[this.GetType().FullName] = "Saved";
                    Logic.SaveState(State);
                }
                else
                {
                    State[this.GetType().FullName] = "";
                }

                Logic.ViewActionRequestTarget = null;
            }

            // Store page state when navigating away
            var pagename = this.GetType().FullName;
            var fs = AppStateManager.Current.GetFrameState(NavigationService);
            if (fs.PageStates.ContainsKey(pagename))
            {
                fs.PageStates[pagename].Clear();
            }
            else
            {
                fs.PageStates[pagename] = new Dictionary<string, object>();
            }
            foreach (var x in State)
            {
                fs.PageStates[pagename].Add(x.Key, x.Value);
            }

            // Cleanup and call navigatedfrom when popping to the root- or anchorpage
            if (e.NavigationMode == NavigationMode.Back)
            {
                foreach (var child in Children.ToList())
                {
                    await ((child as INavigatable)?.NavigatedFromAsync(new NavigationEventArgs(NavigationMode.Back, null)) ?? Task.CompletedTask);
                    Children.Remove(child);
                }
            }
        }

        public async Task NavigatedToAsync(NavigationEventArgs e)
        {
            await OnNavigatedTo(e);
        }

        protected virtual async Task OnNavigatedTo(NavigationEventArgs e)
        {
            var pagename = this.GetType().FullName;
            State.Clear();
            // get state if exists
            var fs = AppStateManager.Current.GetFrameState(NavigationService);
            if (fs.PageStates.ContainsKey(pagename))
            {
                foreach (var x in fs.PageStates[pagename])
                {
                    State.Add(x.Key, x.Value);
                }
            }


            if (_newInstance)
            {
                if (XamarinFormsApplicationBase.Current.IsDebugMode)
                {
                    try
                    {
                        Dictionary<string, object> state = new Dictionary<string, object>();
                        var stream = new System.IO.MemoryStream();
                        ViewLogicBase testVl = null;
                        try
                        {
                            testVl = CreateViewLogic();
                            testVl.Initialize();
                            testVl.SaveState(state);
                        }
                        catch (Exception ex)
                        {
                            if (testVl != null)
                                throw new ViewLogicStateSerializationException($"Error while retrieving state of VL '{testVl.GetType().Name}'.", ex);
                            else
                                throw new ViewLogicStateSerializationException($"Error while creating VL.", ex);
                        }

                        try
                        {
                            new DataContractSerializer(state.GetType(), MobileApplicationBase.Current.KnownTypes).WriteObject(stream, state);
                            stream.Flush();
                            stream.Seek(0, System.IO.SeekOrigin.Begin);
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException($"Error while serializing state of VL '{testVl.GetType().Name}'.", ex);
                        }

                        try
                        {
                            state = new DataContractSerializer(state.GetType(), MobileApplicationBase.Current.KnownTypes).ReadObject(stream) as Dictionary<string, object>;
                            if (state == null)
                            {
                                throw new Exception("State did not deserialize into Dictionary<string, object>.");
                            }

                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException($"Error while deserializing state of VL '{testVl.GetType().Name}'.", ex);
                        }


                        try
                        {
                            testVl = CreateViewLogic();
                            testVl.Initialize();
                            testVl.LoadState(state);
                        }
                        catch (Exception ex)
                        {
                            throw new ViewLogicStateSerializationException($"Error while restoring state of VL '{testVl.GetType().Name}'.", ex);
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
                if (e.NavigationMode == NavigationMode.Back && State.ContainsKey(this.GetType().FullName) && State[this.GetType().FullName].Equals("Saved"))
                {
                    // back to this page. Load previous data and refresh
                    Logic = CreateViewLogic();
                    Logic.Initialize();

                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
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
                        if (e.Parameter is string)
                        {
                            var rawdata = e.Parameter as string;
                            var ps = rawdata.Split('&');
                            foreach (var p in ps)
                            {
                                var split = p.Split('=');
                                if (split.Length > 1)
                                {
                                    var key = split[0];
                                    var value = p.Substring(key.Length + 1);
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
                _newInstance = false;
            }
            else
            {
                if (e.NavigationMode == NavigationMode.New)
                {
                    Logic = CreateViewLogic();
                    Logic.Initialize();

                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;

                    if (e.Parameter is string)
                    {
                        var rawdata = e.Parameter as string;
                        var ps = rawdata.Split('&');
                        foreach (var p in ps)
                        {
                            var split = p.Split('=');
                            if (split.Length > 1)
                            {
                                var key = split[0];
                                var value = p.Substring(key.Length + 1);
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
                    Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
                    Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
                    Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
                    await Logic.RefreshDataAsync();
                    Logic.EnableDisable();
                }
            }
            BindingContext = Logic;
            Logic.NavigatedTo(e.NavigationMode == NavigationMode.Back);
        }

        private async Task Logic_ViewActionRequested(ViewRequestArgs e)
        {
            await OnViewActionRequested(e);
        }
        protected virtual async Task OnViewActionRequested(ViewRequestArgs e)
        {
            if (e is NavigateBackRequestArgs)
            {
                await NavigateBackAsync();
                e.Handled = true;
            }
            else if (e is NavigateToRequestArgs)
            {
                var tmp = (NavigateToRequestArgs)e;
                await NavigateToAsync(tmp.ViewID, tmp.Parameters);
                e.Handled = true;
            }
            else if (e is MessageBoxRequestArgs)
            {
                var mba = (MessageBoxRequestArgs)e;
                if (mba.Buttons == Shared.MessageButton.Ok)
                {
                    await DisplayAlert(mba.Caption, mba.Text, "Ok");
                    mba.Result = Shared.MessageResult.Ok;
                }
                else if (mba.Buttons == Shared.MessageButton.OkCancel)
                {
                    var result = await DisplayAlert(mba.Caption, mba.Text, "Ok", "Cancel");
                    if (result)
                    {
                        mba.Result = Shared.MessageResult.Ok;
                    }
                    else
                    {
                        mba.Result = Shared.MessageResult.Cancel;
                    }
                }
                else if (mba.Buttons == Shared.MessageButton.YesNo)
                {
                    var result = await DisplayAlert(mba.Caption, mba.Text, "Yes", "No");
                    if (result)
                    {
                        mba.Result = Shared.MessageResult.Yes;
                    }
                    else
                    {
                        mba.Result = Shared.MessageResult.No;
                    }
                }
                else if (mba.Buttons == Shared.MessageButton.YesNoCancel)
                {
                    throw new NotImplementedException("Only two button versions are available under Xamarin Forms.");
                }
            }
        }

        public string GetViewID()
        {
            string result = null;
            var attribute = GetType().GetTypeInfo().CustomAttributes.AsEnumerable().FirstOrDefault(x => x.AttributeType.Equals(typeof(ViewRegistrationAttribute)));
            if (attribute != null)
            {
                result = attribute.ConstructorArguments[0].Value.ToString();
            }
            return result;
        }

        public string GetStringTranslation(string stringName, string defaultText)
        {
            return XamarinFormsApplicationBase.Current.GetStringTranslation($"{GetViewID()}_{stringName}", defaultText);
        }
        protected async Task NavigateToAsync(string viewid, Dictionary<string, string> parameters)
        {
            try
            {
                System.Text.StringBuilder param = new System.Text.StringBuilder();
                Type type = await XamarinFormsApplicationBase.Current.FindViewTypeByID(viewid, this.GetType().GetTypeInfo().Assembly);
                if (type == null) throw new ArgumentException("Could not obtain PageType from viewid");

                param.Append(string.Empty);
                if (parameters != null)
                {
                    var lastKey = parameters.Keys.LastOrDefault();
                    foreach (var x in parameters)
                    {
                        param.Append($"{x.Key}={x.Value}");
                        if (x.Key != lastKey)
                        {
                            param.Append(@"&");
                        }
                    }
                }
                await NavigationService.NavigateAsync(type, param.ToString());
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        /// <summary>
        /// Go back if possible
        /// </summary>
        /// <returns></returns>
        protected async Task NavigateBackAsync()
        {
            if (NavigationService.CanGoBack)
                await NavigationService.GoBackAsync();
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (XamarinFormsApplicationBase.Current != null)
                await XamarinFormsApplicationBase.Current.CheckScreenOrientationAsync();
        }
    }
}
