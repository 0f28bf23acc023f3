/*
 * Builds a Xamarin.Forms application layer on MobileApplicationBase, sending device queries,
 * storage folders and platform services to the IBelmerelXFPlatformAbstraction resolved from
 * DependencyService. On a cold start Activated loads the data context and local settings, and
 * after termination it also loads the saved state. Deactivated saves navigation, state, settings,
 * data and then the global AppStateManager state. The data context is written with
 * DataContractSerializer to a main file and a ".bak" copy, and LoadData reads the copy when the
 * main file fails. The class also keeps an append-only error log and a failure-flag file, resolves
 * translations, and maps view IDs to page types through a per-assembly attribute cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Zendanix.Belmerel.Mobile;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.Shared.Storage;
using Xamarin.Forms;
using XForms = Xamarin.Forms;

namespace Zendanix.Belmerel.XF
{
    /// <summary>
    /// Abstract because a subclass must supply TranslationsResourceManager; most platform-dependent
    /// members delegate to the platform abstraction looked up again on every call.
    /// </summary>
    public abstract class XamarinFormsApplicationBase : MobileApplicationBase
    {
        /// <summary>
        /// Both file names are relative to LocalFolder; the error log is appended to by
        /// AppendLogFile and read or deleted by GetErrorLog and ClearErrorLog.
        /// </summary>
        private string errorlogfilename = "unhandledexceptions.log";
        /// <summary>
        /// Only the presence of this file matters: SetAppFailedFlag creates it empty, DidAppFailed
        /// tests for it and ClearAppFailedFlag deletes it.
        /// </summary>
        private string appfailedfilename = "appfailed.txt";
        /// <summary>
        /// Each lock object guards one resource: the missing-translations file, the error log, a
        /// settings reference, the last orientation, the cached device ID or the view cache.
        /// </summary>
        private Object _missingtranslations_lock = new Object();
        private Object _appendlogfile_lock = new Object();
        private Object _localSettings_lock = new Object();
        private Object _roamingSettings_lock = new Object();
        private Object _lastScreenOrientation_lock = new Object();
        private Object _deviceID_lock = new Object();
        /// <summary>
        /// View cache: for each scanned assembly, a map from (view ID, device form, platform) to
        /// the page type carrying that registration; detectedViews fills it once per assembly under
        /// _detectedViews_lock.
        /// </summary>
        private Dictionary<Assembly, Dictionary<Tuple<String, DeviceFormEnum, DevicePlatformEnum>, Type>> _assemblies = new Dictionary<Assembly, Dictionary<Tuple<String, DeviceFormEnum, DevicePlatformEnum>, Type>>();
        private Object _detectedViews_lock = new Object();
        /// <summary>
        /// Assigned by LoadSettings on a cold start; until then LocalSettings returns null and
        /// SaveSettings passes null to AppStateManager.
        /// </summary>
        private Dictionary<String, Object> _localSettings;
        private Dictionary<String, Object> _roamingSettings;

        /// <summary>
        /// Consulted by OnGetStringTranslation only after the base lookup finds nothing.
        /// </summary>
        public abstract ResourceManager TranslationsResourceManager
        {
            get;
        }


        protected XamarinFormsApplicationBase()
        {
            // Starting from an empty string means SaveState stores a string even before any view
            // ID is recorded, so LoadState's cast succeeds.
            LastViewID = String.Empty;
        }

        /// <summary>
        /// Hides the base member with a constant, so design mode never applies to code reached
        /// through this type.
        /// </summary>
        public static new bool IsDesignMode =>
            false;

        /// <summary>
        /// The getter casts the base's static instance; if that instance does not derive from this
        /// class the cast throws InvalidCastException, while null passes through as null.
        /// </summary>
        public new static XamarinFormsApplicationBase Current
        {
            [DebuggerStepThrough]
            get { return (XamarinFormsApplicationBase)MobileApplicationBase.Current; }
            [DebuggerStepThrough]
            set { MobileApplicationBase.Current = value; }
        }

        private static Object _current_lock = new Object();


        private INavigationService _rootFrame;

        public INavigationService RootFrame
        {
            get { return _rootFrame; }
            // The old frame is unregistered before the new one is registered, so AppStateManager
            // tracks only the current root frame; on the first assignment the old value passed is
            // null.
            set
            {
                AppStateManager.Current.UnregisterFrame(_rootFrame);
                _rootFrame = value;
                AppStateManager.Current.RegisterFrame(_rootFrame);
            }
        }

        public override Version ApplicationVersion
        {
            // Not cached: every read asks the platform again and blocks until its task finishes.
            get { return DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetApplicationVersion().Sync(); }
        }

        public override String SSID
        {
            get { return DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetSSID().Sync(); }
        }

        public override void Initialize()
        {
            // The platform handler is registered before base.Initialize runs.
            DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).RegisterUnhandledExceptionHandler();
            base.Initialize();
        }

        protected override async Task<MobileDeviceInfo> OnGetMobileDeviceInfo()
        {
            MobileDeviceInfo mdi = new MobileDeviceInfo();
            // The five device properties are awaited one after another, each from a fresh
            // DependencyService lookup.
            mdi.DeviceForm = await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetCurrentDeviceForm();
            mdi.UserInteractionMode = await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetCurrentUserInteractionMode();
            mdi.DevicePlatform = await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetCurrentDevicePlatform();
            mdi.ScreenSize = await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetCurrentScreenSize();
            mdi.DevicePerformanceLevel = await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetDevicePerformanceLevel();
            return mdi;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            throw new NotImplementedException("Xamarin app cannot be explicitly shut down.");
        }

        public override void CopyTextToClipboard(String text)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Called on start or resume. A cold start cleans temp files and reloads data and settings,
        /// and after termination also the saved state; a resume from suspension restores navigation
        /// only. The alive event is set in both cases.
        /// </summary>
        public virtual void Activated(ApplicationExecutionState previousState)
        {
            // NotRunning, Terminated and ClosedByUser are all treated as cold starts; any other
            // previous state besides Suspended only sets the alive event.
            if (previousState == ApplicationExecutionState.NotRunning || previousState == ApplicationExecutionState.Terminated || previousState == ApplicationExecutionState.ClosedByUser)
            {
                // The file list is taken synchronously before the background task starts, so files
                // created after this point are not deleted. The deletion task is not awaited, so
                // loading continues while files are removed.
                List<IStorageFile> tempfiles = BelmerelTask.Sync(async () => { return await TempFolder.GetFilesAsync(); }, null);
                //Remove old temporary files (but not the failure flag)
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    foreach (IStorageFile file in tempfiles)
                        file.DeleteAsync().Sync();
                });

                //Restore persisted data
                LoadData();

                //Restore persistent settings
                LoadSettings();

                //Restore the state saved before termination
                if (previousState == ApplicationExecutionState.Terminated)
                {
                    // AppStateManager must restore its AppState before LoadState runs, because
                    // State returns that dictionary and LoadState reads its keys.
                    AppStateManager.Current.RestoreState();
                    LoadState();
                }
            }
            else if (previousState == ApplicationExecutionState.Suspended)
            {
                //Restore frame navigation state in app's root frame
                FrameState frameState = AppStateManager.Current.GetFrameState(RootFrame);
                // No frame state exists when the root frame was never registered, and then
                // navigation is left as it is.
                if (frameState != null)
                {
                    RootFrame.SetNavigationState(frameState.NavigationState);
                }
            }

            // Set on every activation path and reset by Deactivated, so the event reflects whether
            // the app is in the foreground.
            ApplicationAliveEvent.Set();
        }

        /// <summary>
        /// Order matters: the frame's navigation state and SaveState both write into
        /// AppStateManager data, and AppStateManager.SaveState runs last so that it persists those
        /// values.
        /// </summary>
        public virtual void Deactivated()
        {
            //Save frame state so it's restored when app returns from suspended state
            FrameState frameState = AppStateManager.Current.GetFrameState(RootFrame);
            if (frameState != null)
            {
                frameState.NavigationState = RootFrame.GetNavigationState();
            }

            //Save application state
            SaveState();

            //Save application persistent settings
            SaveSettings();

            //Save application persistent data
            SaveData();

            //Save global state
            AppStateManager.Current.SaveState();

            ApplicationAliveEvent.Reset();
        }

        /// <summary>
        /// Arbitrary object carried across termination in State; SaveState registers its runtime
        /// type as a known type because the bag is stored as Object.
        /// </summary>
        public Object CommunicationBag
        {
            get;
            set;
        }

        public String LastViewID
        {
            get;
            set;
        }

        protected virtual bool LoadState()
        {
            // SaveState writes the "BelmerelState" marker. Without it the other keys are not read, so
            // a first start keeps the defaults.
            if (State.ContainsKey("BelmerelState"))
            {
                // Read only when the marker is present; if LastViewID was stored as something
                // other than a string, the cast throws InvalidCastException.
                CommunicationBag = State["CommunicationBag"];
                LastViewID = (String)State["LastViewID"];
            }

            return true;
        }

        /// <summary>
        /// Tries the main file first and the ".bak" copy only when the main file yields null. It
        /// returns false only when both fail, leaving DataContext unchanged. Example: a corrupt
        /// main file makes LoadDataFile log and return null, and the backup is loaded instead.
        /// </summary>
        protected virtual bool LoadData()
        {
            String filename = DataContextFilename;
            // For a DataContextFilename of "data.xml" the backup is "data.xml.bak", the same name
            // SaveData writes second.
            String backupfilename = string.Format("{0}.bak", DataContextFilename);
            IApplicationDataContext newDataContext = LoadDataFile(filename);
            if (newDataContext != null)
            {
                try
                {
                    DataContext = newDataContext;
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                newDataContext = LoadDataFile(backupfilename);
                if (newDataContext != null)
                    DataContext = newDataContext;
                else
                    return false;
            }

            // Applies to whichever file was loaded; an inconsistent context is cleared instead of
            // making the load fail.
            if (!DataContext.CheckConsistency())
                DataContext.Clear();

            return true;
        }

        /// <summary>
        /// Deserializes with the runtime type of the current DataContext, so a concrete context
        /// must already be set; if DataContext is null, GetType throws inside the try and the file
        /// counts as failed. A missing file returns null without logging.
        /// </summary>
        private IApplicationDataContext LoadDataFile(String filename)
        {
            IApplicationDataContext dataContext = null;
            try
            {
                if (BelmerelTask.Sync(async () => { return await LocalFolder.FileExistsAsync(filename); }, false))
                {
                    // Open a stream for reading.
                    IStorageFile file = BelmerelTask.Sync(async () => { return await LocalFolder.GetFileAsync(filename); }, null);
                    if (file != null)
                    {
                        using (Stream stream = BelmerelTask.Sync(async () => { return await file.OpenForReadingAsync(); }, null))
                        {
                            // Same serializer type that SaveData uses, so files written there read
                            // back here.
                            dataContext = (IApplicationDataContext)new DataContractSerializer(((Object)DataContext).GetType()).ReadObject(stream);
                            return dataContext;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log write is started but not awaited; the full path records which of the two
                // files failed.
                AppendLogFile("Loading app data context failed (" + Path.Combine(LocalFolder.FullPath, filename) + ").");
                LogException(ex);
                dataContext = null;
            }

            return dataContext;
        }

        private void LoadSettings()
        {
            // A null result is replaced by an empty dictionary, so LocalSettings is non-null after
            // any cold start.
            Dictionary<String, Object> settings = BelmerelTask.Sync(async () => { return await AppStateManager.Current.LoadLocalSettings(); }, null);
            if (settings != null)
            {
                _localSettings = settings;
            }
            else
            {
                _localSettings = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Writes the "BelmerelState" marker first so that LoadState knows the other two keys
        /// exist.
        /// </summary>
        protected virtual void SaveState()
        {
            State["BelmerelState"] = String.Empty;
            if (CommunicationBag != null)
                AddToKnownTypes(CommunicationBag.GetType());

            State["CommunicationBag"] = CommunicationBag;

            State["LastViewID"] = LastViewID;
        }

        /// <summary>
        /// Writes identical content to the main file and then the backup. A null file from
        /// CreateFileAsync returns false, possibly after the main file is already written. Only
        /// AggregateException is caught; any other exception reaches the caller, such as
        /// Deactivated.
        /// </summary>
        protected virtual bool SaveData()
        {
            try
            {
                // The main file first, then the ".bak" copy that LoadData falls back to.
                foreach (String filename in new[] { DataContextFilename, string.Format("{0}.bak", DataContextFilename) })
                {
                    // Open a stream.
                    IStorageFile file = BelmerelTask.Sync(async () => { return await LocalFolder.CreateFileAsync(filename, CollisionOptions.ReplaceExisting); }, null);
                    if (file != null)
                    {
                        using (Stream stream = BelmerelTask.Sync(async () => { return await file.OpenForWritingAsync(); }, null))
                        {
                            // Serialize the application data and save it to stream
                            DataContractSerializer ser = new DataContractSerializer(((Object)DataContext).GetType());
                            ser.WriteObject(stream, DataContext);

                            stream.Flush();
                        }
                    }
                    else
                        return false;
                }
            }
            catch (AggregateException ae)
            {
                return false;
            }

            return true;
        }

        protected virtual void SaveSettings()
        {
            // Persists the live dictionary returned by LocalSettings, so changes callers made to
            // it are saved.
            BelmerelTask.Sync(async () => { await AppStateManager.Current.SaveLocalSettings(_localSettings); });
        }

        /// <summary>
        /// Lets callers persist data or settings at any time, not only in Deactivated.
        /// </summary>
        public void ForceSaveData()
        {
            SaveData();
        }

        public void ForceSaveSettings()
        {
            SaveSettings();
        }

        private static XamarinFormsRegionalHelper _regionalHelper = null;
        private static Object _regionalHelper_lock = new Object();
        /// <summary>
        /// Created lazily on the first read under the lock; the field is static, so every instance
        /// shares one helper.
        /// </summary>
        public override RegionalHelper RegionalHelper
        {
            get
            {
                lock (_regionalHelper_lock)
                {
                    if (_regionalHelper == null)
                    {
                        _regionalHelper = new XamarinFormsRegionalHelper();
                    }

                    return _regionalHelper;
                }
            }
        }

        /// <summary>
        /// The default is null; the method is virtual so a subclass can supply an authority name.
        /// </summary>
        public virtual String GetAndroidFileProviderAuthorityName()
        {
            return null;
        }

        /// <summary>
        /// The base lookup wins. Resources are consulted only when it finds nothing. If the
        /// resource lookup throws, the name itself is returned and reported as not found; no or
        /// empty text is reported as not found too.
        /// </summary>
        protected override bool OnGetStringTranslation(String stringName, out String translatedText)
        {
            // A translation found by the base is returned without consulting resources.
            Boolean found = base.OnGetStringTranslation(stringName, out translatedText);
            if (found)
                return found;

            try
            {
                translatedText = TranslationsResourceManager.GetString(stringName);
            }
            catch (Exception ex)
            {
                LogException(ex);
                // The caller gets the name itself as display text but false as the result, so it
                // can tell that no real translation exists.
                translatedText = stringName;
                return false;
            }

            //Translated text not found, resource identifier probably wrong - so report it.
            if (String.IsNullOrEmpty(translatedText) && IsDebugMode)
            {
                lock (_missingtranslations_lock)
                {
                    // OpenIfExists keeps earlier entries and seeking to the end appends. Example:
                    // a missing "Btn_Ok" adds the line "String name: Btn_Ok" followed by CR LF.
                    IStorageFile file = BelmerelTask.Sync(async () => { return await LocalFolder.CreateFileAsync("missingtranslations.log", CollisionOptions.OpenIfExists); }, null);
                    if (file != null)
                    {
                        using (Stream stream = BelmerelTask.Sync<Stream>(async () => { return await file.OpenForWritingAsync(); }, null))
                        {
                            // Append data
                            stream.Seek(0, SeekOrigin.End);
                            Byte[] buf = Encoding.UTF8.GetBytes(String.Format("String name: {0}\r\n", stringName));
                            stream.Write(buf, 0, buf.Length);

                            stream.Flush();
                        }
                    }
                }
            }

            // ResourceManager.GetString returns null for an unknown name, which yields false here
            // just as an empty text does.
            return !String.IsNullOrEmpty(translatedText);
        }

        /// <summary>
        /// Runs on a thread-pool task; the lock serializes writers so that messages do not
        /// interleave. Every exception is swallowed, so the returned task completes even when
        /// nothing was written.
        /// </summary>
        protected override Task AppendLogFile(string logMessage)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                lock (_appendlogfile_lock)
                {
                    try
                    {
                        IStorageFile file = BelmerelTask.Sync(async () => { return await LocalFolder.CreateFileAsync(errorlogfilename, CollisionOptions.OpenIfExists); }, null);
                        if (file != null)
                        {
                            using (Stream stream = BelmerelTask.Sync(async () => await file.OpenForWritingAsync(), null))
                            {
                                // Append data
                                stream.Seek(0, SeekOrigin.End);
                                // Each message is terminated with Environment.NewLine so entries
                                // stay one per line.
                                Byte[] buf = Encoding.UTF8.GetBytes(logMessage + Environment.NewLine);
                                stream.Write(buf, 0, buf.Length);

                                stream.Flush();
                            }
                        }
                    }
                    catch (Exception ae)
                    { }
                }
            });
        }

        /// <summary>
        /// Returns an open read stream that the caller must dispose, or null when the log is
        /// missing or cannot be opened.
        /// </summary>
        public override async Task<Stream> GetErrorLog()
        {
            try
            {
                IStorageFile file = await LocalFolder.GetFileAsync(errorlogfilename);
                return file != null ? await file.OpenForReadingAsync() : null;
            }
            catch (Exception ex)
            {
                // Failures break into an attached debugger and otherwise pass silently.
                if (Debugger.IsAttached)
                    Debugger.Break();

                return null;
            }
        }

        /// <summary>
        /// Deleting the log lets the next AppendLogFile start a fresh file; errors are swallowed.
        /// </summary>
        public override async Task ClearErrorLog()
        {
            try
            {
                IStorageFile file = await LocalFolder.GetFileAsync(errorlogfilename);
                if (file != null)
                {
                    await file.DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return;
            }
        }

        /// <summary>
        /// ReplaceExisting makes repeated calls leave a single empty flag file.
        /// </summary>
        public override async Task SetAppFailedFlag()
        {
            try
            {
                await LocalFolder.CreateFileAsync(appfailedfilename, CollisionOptions.ReplaceExisting);
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return;
            }
        }

        public override async Task ClearAppFailedFlag()
        {
            try
            {
                IStorageFile file = await LocalFolder.GetFileAsync(appfailedfilename);
                if (file != null)
                {
                    await file.DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return;
            }
        }

        /// <summary>
        /// Any error is reported as false, meaning no failure flag.
        /// </summary>
        public override async Task<Boolean> DidAppFailed()
        {
            try
            {
                return await LocalFolder.FileExistsAsync(appfailedfilename);
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return false;
            }
        }

        /// <summary>
        /// Backed by AppStateManager's AppState, which is why RestoreState must precede LoadState
        /// and AppStateManager.SaveState must follow SaveState.
        /// </summary>
        protected override IDictionary<string, Object> State
        {
            [DebuggerStepThrough]
            get { return AppStateManager.Current.AppState; }
        }

        /// <summary>
        /// The lock covers only reading the reference; callers receive the live dictionary itself.
        /// </summary>
        public override IDictionary<String, Object> LocalSettings
        {
            [DebuggerStepThrough]
            get
            {
                lock (_localSettings_lock)
                {
                    return _localSettings;
                }
            }
        }

        public override IDictionary<String, Object> RoamingSettings
        {
            [DebuggerStepThrough]
            get
            {
                lock (_roamingSettings_lock)
                {
                    return _roamingSettings;
                }
            }
        }

        /// <summary>
        /// Not cached: each access fetches the folder from the platform again and blocks until it
        /// is returned.
        /// </summary>
        public virtual IStorageFolder LocalFolder
        {
            get
            {
                return BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetLocalFolder(); }, null);
            }
        }

        public virtual IStorageFolder TempFolder
        {
            get
            {
                return BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetTempFolder(); }, null);
            }
        }

        /// <summary>
        /// GenerateUniqueName avoids clashes even if a generated name repeats; the file is created
        /// in TempFolder, which a cold start empties.
        /// </summary>
        public virtual async Task<IStorageFile> CreateTemporaryFile()
        {
            return await TempFolder.CreateFileAsync("Temp_" + Crypt.GenerateUniqueString(), CollisionOptions.GenerateUniqueName);
        }

        public virtual async Task<IStorageFile> CreateTemporaryFile(String filename)
        {
            return await TempFolder.CreateFileAsync(filename, CollisionOptions.GenerateUniqueName);
        }

        /// <summary>
        /// The caller owns and must dispose the stream; the file itself remains until Activated
        /// deletes temp files on the next cold start.
        /// </summary>
        public override async Task<Stream> CreateTemporaryFileStream()
        {
            IStorageFile file = await CreateTemporaryFile();
            Stream stream = await file.OpenForWritingAsync();
            return stream;
        }

        public override async Task<UserInfo> GetUserInfo()
        {
            return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetUserInfo();
        }

        public override async Task<List<Contact>> GetContacts()
        {
            return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetContacts();
        }

        public override async Task<List<Account>> GetAccounts()
        {
            return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetAccounts();
        }

        public override async Task<ScreenOrientationEnum> GetCurrentScreenOrientation()
        {
            return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetCurrentScreenOrientation();
        }

        /// <summary>
        /// The first call always fires because the last orientation starts as null; later calls
        /// fire only on a change. The event is dispatched on the UI scheduler and is not awaited
        /// inside the lock.
        /// </summary>
        internal async Task CheckScreenOrientationAsync()
        {
            var orientation = await GetCurrentScreenOrientation();
            lock (_lastScreenOrientation_lock)
            {
                if (orientation != _lastScreenOrientation)
                {
                    _lastScreenOrientation = orientation;
                    EventBroadcaster.Current.FireEventAsync<ScreenOrientationChangedArgs>(new ScreenOrientationChangedArgs(), UITaskScheduler);
                }
            }
        }

        private ScreenOrientationEnum? _lastScreenOrientation = null;
        /// <summary>
        /// Nesting count for screen-lock prevention. The platform is called only on the 0→1 and 1→0
        /// transitions. Example: Request, Request, Release leaves the count at 1 and prevention
        /// active; the next Release drops it to 0 and releases.
        /// </summary>
        private int _screenLockPrevent_nestlevel = 0;
        public override async Task RequestScreenLockPrevent()
        {
            // Limiting calls to the UI scheduler keeps the counter on one thread, which is why it
            // needs no lock.
            if (TaskScheduler.Current != UITaskScheduler)
                throw new InvalidOperationException("'RequestScreenLockPrevent' can be called only on UI thread.");

            if (_screenLockPrevent_nestlevel == 0)
            {
                await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).RequestScreenLockPrevent();
            }
            ++_screenLockPrevent_nestlevel;
        }

        public override async Task ReleaseScreenLockPrevent()
        {
            if (TaskScheduler.Current != UITaskScheduler)
                throw new InvalidOperationException("'ReleaseScreenLockPrevent' can be called only on UI thread.");

            --_screenLockPrevent_nestlevel;
            if (_screenLockPrevent_nestlevel == 0)
            {
                await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).ReleaseScreenLockPrevent();
            }
        }

        private String _deviceID;
        public override String DeviceID
        {
            get
            {
                lock (_deviceID_lock)
                {
                    // Only a non-null result is cached; a null from the platform is fetched again
                    // on the next read.
                    if (_deviceID == null)
                    {
                        _deviceID = BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetDeviceID(); }, null);
                    }
                }

                return _deviceID;
            }
        }


        public override String DeviceName
        {
            get
            {
                // Unlike DeviceID, the name, SKU, screen info and OS are fetched anew on every
                // read.
                return BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetDeviceName(); }, null);
            }
        }

        public override String DeviceSKU
        {
            get
            {
                return BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetDeviceSKU(); }, null);
            }
        }

        public override String ScreenInfo
        {
            get
            {
                return BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetScreenInfo(); }, null);
            }
        }

        public override string OS
        {
            get
            {
                return BelmerelTask.Sync(async () => { return await DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetOS(); }, null);
            }
        }

        /// <returns>True - finger touch pressence is detected, otherwise if false is returned the system cannot rely on finger touches.</returns>
        public static bool IsTouchPresent()
        {
            // Constant answers: touch is assumed present, while mouse and keyboard are assumed
            // absent.
            return true;
        }

        /// <returns>True - mouse or mouse emulation pressence is detected, otherwise if false is returned the system cannot rely on currsor movements.</returns>
        public static bool IsMousePresent()
        {
            return false;
        }

        /// <returns>True - keyboard pressence is detected, otherwise if false is returned the system cannot rely on keystrokes.</returns>
        public static bool IsKeyboardPresent()
        {
            return false;
        }

        /// <summary>
        /// Searches the assembly's registrations in three passes, from most to least specific: the
        /// exact device form, then any overlapping form flag, then any form. Every pass requires
        /// the platform flags to overlap. Example: with form Phone, an entry registered as
        /// Phone|Tablet fails the first pass and matches the second. Returns null when no pass
        /// matches.
        /// </summary>
        protected override async Task<Type> OnFindViewTypeByID(string viewid, Assembly assembly)
        {
            // The current form and platform are read once before taking the lock so that all
            // passes compare against the same values.
            var devform = CurrentDeviceForm;
            var devplatform = CurrentDevicePlatform;

            lock (_detectedViews_lock)
            {
                // Sorting by form value ascending means that when several registrations match, the
                // one with the lowest form value is chosen.
                var ventry = detectedViews(assembly)
                    .OrderBy(x => x.Item2)
                    .ThenBy(x => x.Item2)
                    .FirstOrDefault(x => x.Item1 == viewid
                    && x.Item2 == devform
                    && (x.Item3 & devplatform) != 0);
                if (ventry != null)
                    return _assemblies[assembly][ventry];

                ventry = detectedViews(assembly)
                    .OrderBy(x => x.Item2)
                    .ThenBy(x => x.Item2)
                    .FirstOrDefault(x => x.Item1 == viewid
                    && (x.Item2 & devform) != 0
                    && (x.Item3 & devplatform) != 0);
                if (ventry != null)
                    return _assemblies[assembly][ventry];

                ventry = detectedViews(assembly)
                    .OrderBy(x => x.Item2)
                    .ThenBy(x => x.Item2)
                    .FirstOrDefault(x => x.Item1 == viewid
                    && (x.Item3 & devplatform) != 0);
                if (ventry != null)
                    return _assemblies[assembly][ventry];

                if (Debugger.IsAttached)
                    Debugger.Break();

                return null;
            }
        }

        /// <summary>
        /// Scans an assembly only on its first request. Each class deriving from a Xamarin.Forms
        /// page type is checked for a ViewRegistrationAttribute, and its first one is indexed under
        /// (ID, form, platform). Later requests return the cached keys.
        /// </summary>
        private IEnumerable<Tuple<String, DeviceFormEnum, DevicePlatformEnum>> detectedViews(Assembly assembly)
        {
            lock (_detectedViews_lock)
            {
                if (!_assemblies.ContainsKey(assembly))
                {
                    _assemblies.Add(assembly, new Dictionary<Tuple<String, DeviceFormEnum, DevicePlatformEnum>, Type>());
                    var foundviewids = _assemblies[assembly];

                    IEnumerable<Type> bubutypes = assembly.DefinedTypes
                        .Where(x => x.IsClass && (x.IsSubclassOf(typeof(Page)) || x.IsSubclassOf(typeof(MasterDetailPage)) || x.IsSubclassOf(typeof(TabbedPage)) || x.IsSubclassOf(typeof(CarouselPage))))
                        .Select(x => x.AsType());

                    foreach (Type bubutype in bubutypes)
                    {
                        var data = bubutype.CustomAttributes.AsEnumerable()
                        .Where(x => x.AttributeType.Equals(typeof(ViewRegistrationAttribute)))
                        .FirstOrDefault();
                        if (data != null)
                        {
                            // Constructor argument order is fixed: view ID, then device form, then
                            // device platform.
                            var viewid = data.ConstructorArguments[0].Value.ToString();
                            var devform = (DeviceFormEnum)data.ConstructorArguments[1].Value;
                            var devplatform = (DevicePlatformEnum)data.ConstructorArguments[2].Value;

                            // A second type with an identical triple is skipped, so the first type
                            // found keeps the registration; an attached debugger breaks to flag
                            // it.
                            if (foundviewids.ContainsKey(new Tuple<string, DeviceFormEnum, DevicePlatformEnum>(viewid, devform, devplatform)))
                            {
                                if (Debugger.IsAttached)
                                    Debugger.Break();
                            }
                            else
                            {
                                foundviewids.Add(new Tuple<String, DeviceFormEnum, DevicePlatformEnum>(viewid, devform, devplatform), bubutype);
                            }
                        }
                    }
                }

                var dict = _assemblies[assembly];
                return dict.Keys;
            }
        }

        public override bool IsNetworkConnected
        {
            get { return false; }
        }

        protected override Task<PowerInfo> OnGetPowerInfoAsync()
        {
            return DependencyService.Get<IBelmerelXFPlatformAbstraction>(DependencyFetchTarget.GlobalInstance).GetPowerInfo();
        }

        public string GetMapsKey()
        {
            return OnGetMapsKey();
        }

        /// <summary>
        /// The default breaks into an attached debugger to signal that no key is configured; a
        /// subclass overrides this to supply the key.
        /// </summary>
        protected virtual string OnGetMapsKey()
        {
            if (Debugger.IsAttached)
                Debugger.Break();

            return String.Empty;
        }
    }
}
