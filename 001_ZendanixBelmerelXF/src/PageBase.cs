using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
	/// <summary>
	/// PageBase is the base class for all views in the Xamarin Forms version
	/// of BELMEREL.
	/// </summary>
	public abstract class PageBase : ContentPage, INavigatable
	{
		/// <summary>
		/// Set only by the constructor and cleared after the first OnNavigatedTo, so only the first
		/// arrival on this instance builds logic from frame state; later arrivals go through the
		/// branch for existing instances.
		/// </summary>
		private bool _newInstance;

		private ViewLogicBase _logic;
		protected virtual ViewLogicBase Logic
		{
			get { return _logic; }
			set { _logic = value; }
		}

		protected virtual ViewLogicBase CreateViewLogic()
		{
			return null;
		}

		/// <summary>
		/// Working copy of this page's state. OnNavigatedTo refills it from the frame state and
		/// OnNavigatedFrom copies it back, keyed by the page type's full name.
		/// </summary>
		private Dictionary<string, object> _state = new Dictionary<string, object>();

		public PageBase()
		{
			_newInstance = true;
			// Enabled keeps the page instance while not active, so a later arrival can reuse the
			// existing Logic instead of recreating it.
			NavigationCacheMode = NavigationCacheMode.Enabled;
		}

		/// <summary>
		/// Receives intermediate events from Xamarin Forms. The only one we are
		/// really interested in is when the form is re-layouted.
		/// 
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Size allocation can happen before the application object is set up, so the
			// orientation check is skipped then.
			if (XamarinFormsApplicationBase.Current != null)
			{
				// Not awaited, so the layout pass never waits for the orientation check to finish.
				XamarinFormsApplicationBase.Current.CheckScreenOrientationAsync();
			}
		}

		#region INavigatable members

		/// <summary>
		/// Gets or sets the navigation service that is used to navigate 
		/// forwards and backwards through the view hierarchy.
		/// </summary>
		public INavigationService NavigationService { get; set; }

		/// <summary>
		/// Gets or sets the mode of this view while not active.
		/// </summary>
		public NavigationCacheMode NavigationCacheMode { get; set; }

		/// <summary>
		/// Can be called by the view to save the state of its view model before unloading
		/// happens, in order to make restoring easier.
		/// </summary>
		public void SaveState()
		{
			if (Logic != null)
			{
				Logic.SaveState(State);
			}
		}

		/// <summary>
		/// Gets the perseved state of this view. The state can be used by the
		/// associated view logic to keep an internal state, or as storage for
		/// navigation parameters.
		/// </summary>
		protected Dictionary<string, object> State
		{
			get { return _state; }
		}

		/// <summary>
		/// Call before navigating away from this view.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public async Task NavigatingFromAsync(NavigatingCancelEventArgs e)
		{
			await OnNavigatingFrom(e);
		}

		/// <summary>
		/// Called by the BELMEREL framework when the framework determines that this
		/// view should navigate to another view, thus unloading this view.
		/// 
		/// BELMEREL calls this method usually when this view model completed a service request.
		/// </summary>
		/// <param name="e">Provides extenede navigation event parameters.</param>
		/// <returns></returns>
		protected virtual async Task OnNavigatingFrom(NavigatingCancelEventArgs e)
		{
			// Logic must be set by the time this runs; a null Logic throws here. A refusal from
			// the logic cancels the navigation, but the bag below is still handed back either way.
			if (!await Logic.NavigatingFromAsync(e.NavigationMode == NavigationMode.Back))
				e.Cancel = true;

			// Bring the communication bag back to BELMEREL for reuse.
			XamarinFormsApplicationBase.Current.CommunicationBag = Logic.CommunicationBag;
		}


		/// <summary>
		/// Called by the BELMEREL framework after navigation from this view is completed.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public async Task NavigatedFromAsync(NavigationEventArgs e)
		{
			await OnNavigatedFrom(e);
		}


		/// <summary>
		/// Called by the BELMEREL framework after navigation from this view is completed.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected virtual async Task OnNavigatedFrom(NavigationEventArgs e)
		{
			// Remember for the binding framework from where we came.
			XamarinFormsApplicationBase.Current.LastViewID = GetViewID();

			if (Logic != null)
			{
				// A marker under the page type's full name tells the next arrival whether usable
				// state exists. Going back pops this page, so the marker is blanked and a later
				// arrival starts fresh.
				Logic.NavigatedFrom(e.NavigationMode == NavigationMode.Back);

				if (e.NavigationMode != NavigationMode.Back)
				{
					// Let's save the perseved frame state with this page so we can reuse it when 
					// this page is being navigated back to.
					State[GetType().FullName] = "Saved";
					Logic.SaveState(State);
				}
				else
					State[GetType().FullName] = "";


				// Detaching the request target keeps a page that is no longer shown from handling
				// requests its logic raises.
				Logic.ViewActionRequestTarget = null;
			}

			// Save the current state of this page away so that we can restore it later.
			string frameState = GetType().FullName;

			// The stored table is cleared and refilled rather than replaced, so any holder of the
			// existing dictionary sees the new contents.
			FrameState value = AppStateManager.Current.GetFrameState(NavigationService);
			if (value.PageStates.ContainsKey(frameState))
			{
				// A cached state exists, clear out the state table.
				value.PageStates[frameState].Clear();
			}
			else
				value.PageStates[frameState] = new Dictionary<string, object>();

			// Save/refresh the current state.
			foreach (var state in State)
			{
				value.PageStates[frameState].Add(state.Key, state.Value);
			}

		}

		/// <summary>
		/// Callback method for notification that a navigation operation to target view  
		/// type content has completed.
		/// 
		/// The callback is also used to supply parameters to this view, or any other
		/// navigatable view, that was targeted. Parameters can either be POCOs or single
		/// strings.
		/// </summary>
		/// <param name="e">
		/// NavigationParmater contains the navigation parameter.
		/// </param>
		/// <returns></returns>
		public async Task NavigatedToAsync(NavigationEventArgs e)
		{
			await OnNavigatedTo(e);
		}


		/// <summary>
		/// Callback method for notification that a navigation operation to target view  
		/// type content has completed.
		/// 
		/// The callback is also used to supply parameters to this view, or any other
		/// navigatable view, that was targeted. Parameters can either be POCOs or single
		/// strings.
		/// </summary>
		/// <param name="e">
		/// NavigationParmater contains the navigation parameter.
		/// </param>
		/// <returns></returns>
		protected virtual async Task OnNavigatedTo(NavigationEventArgs e)
		{
			// Let's try to get a frame state for this frame, ...
			string frameState = GetType().FullName;

			// Cleared first so entries left from an earlier visit cannot survive when the frame
			// holds no state for this page type.
			State.Clear();
			FrameState value = AppStateManager.Current.GetFrameState(NavigationService);
			if (value.PageStates.ContainsKey(frameState))
			{
				foreach (var state in value.PageStates[frameState])
				{
					State.Add(state.Key, state.Value);
				}
			}

			if (_newInstance)
			{
				// This page didn't exist before, or it was just created because
				// the app was restored after being terminated. Let's check if we
				// have stored state in the frame that we can use to restore this page.

				if (XamarinFormsApplicationBase.Current.IsDebugMode)
				{
					// Debug only. This round-trips a freshly created logic's state through
					// DataContractSerializer and back into a second logic. Failures are caught and
					// dropped just below, so this never changes the navigation that follows.
					try
					{
						var state = new Dictionary<string, object>();

						MemoryStream stream = new MemoryStream();
						ViewLogicBase logic = null;
						try
						{
							logic = CreateViewLogic();
							logic.Initialize();
							logic.SaveState(state);
						}
						catch (Exception ex)
						{
							// A null logic means CreateViewLogic itself failed or returned null,
							// so the message cannot name a logic type.
							if (logic != null)
								throw new ViewLogicStateSerializationException(string.Format("Error while retrieving state of VL '{0}'.", logic.GetType().Name), ex);
							throw new ViewLogicStateSerializationException("Error while creating VL.", ex);
						}
						try
						{
							// Serialize
							DataContractSerializer serializer = new DataContractSerializer(state.GetType(), MobileApplicationBase.Current.KnownTypes);
							serializer.WriteObject(stream, state);
							stream.Flush();
							stream.Seek(0, SeekOrigin.Begin);
						}
						catch (Exception ex)
						{
							throw new ViewLogicStateSerializationException(string.Format("Error while serializing state of VL '{0}'.", logic.GetType().Name), ex);
						}
						try
						{
							// Deserialize
							DataContractSerializer serializer = new DataContractSerializer(state.GetType(), MobileApplicationBase.Current.KnownTypes);
							state = serializer.ReadObject(stream) as Dictionary<string, object>;
							if (state == null)
								throw new Exception("State did not deserialize into Dictionary<string, object>.");
						}
						catch (Exception ex)
						{
							throw new ViewLogicStateSerializationException(string.Format("Error while deserializing state of VL '{0}'.", logic.GetType().Name), ex);
						}
						try
						{
							// Set the new restored state
							logic = CreateViewLogic();
							logic.Initialize();
							logic.LoadState(state);
						}
						catch (Exception ex)
						{
							throw new ViewLogicStateSerializationException(string.Format("Error while restoring state of VL '{0}'.", logic.GetType().Name), ex);
						}
					}
					catch (ViewLogicStateSerializationException)
					{
					}
				}

				// Logic is rebuilt from saved state only on a Back arrival whose marker reads
				// "Saved". RefreshDataAsync is used instead of LoadDataAsync because the data
				// comes from restored state.
				if (e.NavigationMode == NavigationMode.Back && State.ContainsKey(GetType().FullName) && State[GetType().FullName].Equals("Saved"))
				{
					Logic = CreateViewLogic();
					Logic.Initialize();
					Logic.ViewActionRequestTarget = Logic_ViewActionRequested;
					Logic.LoadState(State);
					Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
					Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
					// BindingContext is set before data loads, so bindings show the values as they
					// arrive.
					BindingContext = Logic;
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

					// A fresh instance reached by any mode other than New or a restorable Back
					// gets logic but no BindingContext and no data load.
					if (e.NavigationMode == NavigationMode.New)
					{
						// Get parameters submitted from the page we navigated to this time.
						if (e.Parameter is string)
						{
							// Parameter string format is key=value pairs joined by '&'. Only the
							// first '=' splits a pair, so "a=b=c" gives key "a" and value "b=c".
							// Pairs without '=' are dropped. Keys the logic has not already
							// declared in Parameters are ignored.
							var paramList = ((string)e.Parameter).Split('&');
							foreach (var p in paramList)
							{
								var values = p.Split('=');
								if (values.Length > 1)
								{
									// We expect at least two elements separated by =.
									string key = values[0];
									// Substring of the original pair keeps any later '='
									// characters in the value. Key and value are trimmed only
									// after this, so " a = 1" yields "a" and "1".
									string paramValue = p.Substring(key.Length + 1);
									key = key.Trim();
									paramValue = paramValue.Trim();
									if (Logic.Parameters.ContainsKey(key))
									{
										Logic.Parameters[key] = paramValue;
									}
								}
							}
						}

						BindingContext = Logic;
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

					// Get parameters submitted from the page we navigated to this time.
					if (e.Parameter is string)
					{
						var paramList = ((string)e.Parameter).Split('&');
						foreach (var p in paramList)
						{
							var values = p.Split('=');
							if (values.Length > 1)
							{
								// We expect at least two elements separated by =.
								string key = values[0];
								string paramValue = p.Substring(key.Length + 1);
								key = key.Trim();
								paramValue = paramValue.Trim();
								if (Logic.Parameters.ContainsKey(key))
								{
									Logic.Parameters[key] = paramValue;
								}

							}
						}
					}

					BindingContext = Logic;
					await Logic.LoadDataAsync();
					Logic.EnableDisable();
				}
				else
				{
					// An existing instance reached by any mode other than New keeps its Logic and
					// only refreshes. Here Logic must already exist from an earlier arrival.
					Logic.NavigatedFromView = XamarinFormsApplicationBase.Current.LastViewID;
					Logic.CommunicationBag = XamarinFormsApplicationBase.Current.CommunicationBag;
					Logic.ViewActionRequestTarget = Logic_ViewActionRequested;

					BindingContext = Logic;
					await Logic.RefreshDataAsync();
					Logic.EnableDisable();
				}
			}

			// Runs after every branch. It needs a non-null Logic, which the fresh-instance
			// branches set only for New or a restorable Back.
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
				return;
			}

			if (e is NavigateToRequestArgs)
			{
				var navRequest = (NavigateToRequestArgs)e;
				await NavigateToAsync(navRequest.ViewID, navRequest.Parameters);
				e.Handled = true;
				return;
			}

			if (e is GlobalNavigationRequestArgs)
			{
				var gnr = (GlobalNavigationRequestArgs)e;
				// Navigates the root frame rather than this page's NavigationService, so the
				// target opens at app level. Parameters use the same key=value&key=value format
				// that OnNavigatedTo parses.
				Type viewType = await XamarinFormsApplicationBase.Current.FindViewTypeByID(gnr.ViewID, GetType().GetTypeInfo().Assembly);
				StringBuilder parameters = new StringBuilder();
				parameters.Append(string.Empty);
				if (gnr.Parameters != null)
				{
					var lastKey = gnr.Parameters.Keys.LastOrDefault();
					foreach (var kvp in gnr.Parameters)
					{
						parameters.Append(string.Format("{0}={1}", kvp.Key, kvp.Value));
						// Separators are placed by comparing each key with the last one.
						// Dictionary keys are unique, so exactly one '&' falls between consecutive
						// pairs.
						if (kvp.Key != lastKey)
							parameters.Append("&");
					}
				}

				await XamarinFormsApplicationBase.Current.RootFrame.NavigateAsync(viewType, parameters.ToString());
				e.Handled = true;
				return;
			}
			// The browser request is not marked handled and does not return, unlike the navigation
			// requests above.
			if (e is WebBrowserRequestArgs)
			{
				await Browser.OpenAsync((e as WebBrowserRequestArgs).Url);
			}
			if (e is MessageBoxRequestArgs)
			{
				var mba = (MessageBoxRequestArgs)e;
				if (mba.Buttons == MessageButton.Ok)
				{
					await DependencyService.Get<IBelmerelXFPlatformAbstraction>().ShowMessageBox(this, mba.Caption, mba.Text, XamarinFormsApplicationBase.Current.GetStringTranslation("BelmerelMessageBox_Ok", "Ok"));
					mba.Result = MessageResult.Ok;
				}
				else if (mba.Buttons == MessageButton.OkCancel)
				{
					if (await DependencyService.Get<IBelmerelXFPlatformAbstraction>().ShowMessageBox(this, mba.Caption, mba.Text, XamarinFormsApplicationBase.Current.GetStringTranslation("BelmerelMessageBox_Ok", "Ok"), XamarinFormsApplicationBase.Current.GetStringTranslation("BelmerelMessageBox_Cancel", "Cancel")))
						mba.Result = MessageResult.Ok;
					else
						mba.Result = MessageResult.Cancel;
				}
				else if (mba.Buttons == MessageButton.YesNo)
				{
					if (await DependencyService.Get<IBelmerelXFPlatformAbstraction>().ShowMessageBox(this, mba.Caption, mba.Text, XamarinFormsApplicationBase.Current.GetStringTranslation("BelmerelMessageBox_Yes", "Yes"), XamarinFormsApplicationBase.Current.GetStringTranslation("BelmerelMessageBox_No", "No")))
						mba.Result = MessageResult.Yes;
					else
						mba.Result = MessageResult.No;
				}
				else if (mba.Buttons == MessageButton.YesNoCancel)
				{
					// The platform message box offers at most two buttons, so a three-button
					// request is rejected.
					throw new NotImplementedException("Only two button versions are available under Xamarin Forms.");
				}
			}
			if ((e as ShareFilesRequestArgs) is ShareFilesRequestArgs shareFilesArgs)
			{
				// An empty file list shares nothing.
				if (shareFilesArgs.Files.Count == 1)
				{
					// The 1x1 source rectangle at the origin gives the share sheet an anchor on
					// devices that present it as a popover.
					await Share.RequestAsync(new ShareFileRequest
					{
						Title = shareFilesArgs.Caption,
						File = new ShareFile(shareFilesArgs.Files[0]),
						PresentationSourceBounds = new System.Drawing.Rectangle(0, 0, 1, 1), // This is for iPads / Simulator.
					});
				}
				else if (shareFilesArgs.Files.Count > 1)
				{
					await Share.RequestAsync(new ShareMultipleFilesRequest()
					{
						Title = shareFilesArgs.Caption,
						Files = shareFilesArgs.Files.Select(x => new ShareFile(x)).ToList(),
						PresentationSourceBounds = new System.Drawing.Rectangle(0, 0, 1, 1) // This is for iPads / Simulator.
					});
				}

			}
		}

		/// <summary>
		/// Returns the ViewID that is used to uniquely identify this view.
		/// </summary>
		/// <returns></returns>
		public string GetViewID()
		{
			string viewID = null;

			// Null when the page type has no ViewRegistrationAttribute. The first constructor
			// argument of that attribute is taken as the ID.
			var attr = GetType().GetTypeInfo().CustomAttributes.AsEnumerable().FirstOrDefault(x => x.AttributeType.Equals(typeof(ViewRegistrationAttribute)));
			if (attr != null)
			{
				viewID = attr.ConstructorArguments[0].Value.ToString();
			}

			return viewID;
		}

		/// <summary>
		/// Returns the string resource that is associated with this view. Constructs a resource key using the 
		/// view ID at first. If not found, tries to find a resource without having the ViewID as a prefix.
		/// </summary>
		/// <param name="stringName">The name of the message. Is concatenated with the view ID to form a resource key.</param>
		/// <param name="defaultText">Is used when no translation could be found, including when resource strings were not initialized.</param>
		/// <returns></returns>
		public string GetStringTranslation(string stringName, string defaultText)
		{
			// The key is "<ViewID>_<stringName>". With no ViewID the key starts with "_".
			return XamarinFormsApplicationBase.Current.GetStringTranslation(string.Format("{0}_{1}", this.GetViewID(), stringName), defaultText);
		}

		#endregion.

		/// <summary>
		/// Navigates to the view with the passed ID.
		/// </summary>
		/// <param name="viewid">ID of the view that gets navigated to. The parameter <see cref="parameters"/> can be empty. In that case no additional parameters are passed to the supplied view. If not, the parameter string is passed as a navigation parameter.</param>
		/// <param name="parameters">Parameters are passed as a dictionary, keys are identifiers, values are arbitrary strings.</param>
		/// <returns>A task for this operation.</returns>
		protected async Task NavigateToAsync(string viewid, Dictionary<string, string> parameters)
		{
			try
			{
				StringBuilder param = new StringBuilder();
				// Find the view type for the passed id. Might throw an exception if not found.
				Type pageType = await XamarinFormsApplicationBase.Current.FindViewTypeByID(viewid, GetType().GetTypeInfo().Assembly);
				if (pageType == null)
					throw new ArgumentException("Could not obtain PageType from viewid");

				param.Append(string.Empty);
				if (parameters != null)
				{
					var lastKey = parameters.Keys.LastOrDefault();
					foreach (var kvp in parameters)
					{
						param.Append(string.Format("{0}={1}", kvp.Key, kvp.Value));
						if (kvp.Key != lastKey)
							param.Append("&");
					}
				}

				await NavigationService.NavigateAsync(pageType, param.ToString());
			}
			catch
			{
				// Every exception is swallowed here, so callers never see a failure. Attached
				// debuggers break to make it visible.
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
			}
		}

		protected async Task NavigateBackAsync()
		{
			// A request to go back with nothing to go back to is ignored.
			if (NavigationService.CanGoBack)
			{
				await NavigationService.GoBackAsync();
			}
		}
	}
}
