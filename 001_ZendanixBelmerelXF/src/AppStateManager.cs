using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.IO;

#if NETFX_CORE
using Windows.UI.Xaml.Controls;
using Windows.Storage.Streams;
#else
using Zendanix.Belmerel.Shared.Storage;
#endif
using Xamarin.Forms;
#if !WINDOWS_PHONE
using System.Text;
#endif

using Zendanix.Belmerel.Shared;

namespace Zendanix.Belmerel.XF
{
    public class AppStateManager
    {
        private Dictionary<WeakReference<INavigationService>, FrameState> _frameStates = new Dictionary<WeakReference<INavigationService>, FrameState>();
        private Dictionary<String, Object> _appState = new Dictionary<String, Object>();

        private object _register_lock = new object();

        protected AppStateManager()
        {
        }

        private static AppStateManager _current = new AppStateManager();
        public static AppStateManager Current
        {
            get
            {
                return _current;
            }
        }

        public void RegisterFrame(INavigationService frame)
        {
            lock (_register_lock)
            {
                if (GetFrame(frame) == null)
                {
                    _frameStates.Add(new WeakReference<INavigationService>(frame), new FrameState());
                }
            }
        }

        public void UnregisterFrame(INavigationService frame)
        {
            lock (_register_lock)
            {
                var grabCache = GetFrame(frame);
                if (grabCache != null)
                {
                    _frameStates.Remove(grabCache);
                }
            }
        }

        private WeakReference<INavigationService> GetFrame(INavigationService frame)
        {
            return _frameStates.Keys.FirstOrDefault(
                x =>
                {
                    INavigationService outFrame;
                    return x.TryGetTarget(out outFrame)
                    && outFrame == frame;
                }
            );
        }

        public List<Type> KnownTypes { get { return XamarinFormsApplicationBase.Current.KnownTypes; } }
        public Dictionary<String, Object> AppState { get { return _appState; } protected set { _appState = value; } }

        public FrameState GetFrameState(INavigationService frame)
        {
            lock (_register_lock)
            {
                FrameState result = null;
                foreach (var pair in _frameStates)
                {
                    INavigationService outFrame = null;
                    if (pair.Key.TryGetTarget(out outFrame) && outFrame == frame)
                    {
                        result = pair.Value;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Saves the complete navigation stack and application state. May be used in OnSuspending
        /// </summary>
        public bool SaveState()
        {
            lock (_register_lock)
            {
                // notify each frame to save it's pages and retrieve their data
                var framesToSave = new Dictionary<String, FrameState>();
                foreach (var pair in _frameStates)
                {
                    INavigationService outFrame;
                    if (pair.Key.TryGetTarget(out outFrame))
                    {
                        framesToSave.Add(outFrame.Name, pair.Value);
                    }
                }

                var file = BelmerelTask.Sync<IStorageFile>(() => XamarinFormsApplicationBase.Current.LocalFolder.CreateFileAsync(_stateFilename, CollisionOptions.ReplaceExisting));
                if (file == null) return false;
                using (Stream stream = BelmerelTask.Sync<Stream>(() => file.OpenForWritingAsync()))
                {
                    var appState = new AppState()
                    {
                        ApplicationState = this.AppState,
                        FrameState = framesToSave
                    };
                    DataContractSerializer xs = new DataContractSerializer(typeof(AppState), KnownTypes.AsEnumerable());
                    xs.WriteObject(stream, appState);

                    stream.Flush();
                }

                return true;
            }
        }

        /// <summary>
        /// Restores the complete navigation stack and applications state
        /// </summary>
        /// <returns>True if succeeded</returns>
        public bool RestoreState()
        {
            lock (_register_lock)
            {
                try
                {
                    Dictionary<String, FrameState> frameStates = null;
                    if (BelmerelTask.Sync<bool>(() => XamarinFormsApplicationBase.Current.LocalFolder.FileExistsAsync(_stateFilename), false))
                    {
                        var file = BelmerelTask.Sync(() => XamarinFormsApplicationBase.Current.LocalFolder.GetFileAsync(_stateFilename));
                        if (file != null)
                        {
                            using (Stream loadStream = BelmerelTask.Sync<Stream>(() => file.OpenForReadingAsync()))
                            {
                                try
                                {
                                    DataContractSerializer xs = new DataContractSerializer(typeof(AppState), KnownTypes.AsEnumerable());
                                    var appState = (AppState)xs.ReadObject(loadStream);

                                    AppState = appState.ApplicationState;
                                    frameStates = appState.FrameState;
                                }
                                catch (Exception ex)
                                {
                                    BelmerelApplicationBase.Current.LogException(ex);

                                    try
                                    {
                                        loadStream.Seek(0, SeekOrigin.Begin);
                                        using (var reader = new StreamReader(loadStream))
                                        {
                                            var statedata = reader.ReadToEnd();
                                            StringBuilder sb = new StringBuilder();
                                            sb.AppendLine("Problem deserializing appstate: " + ex.Message);
                                            sb.AppendLine("State:");
                                            sb.AppendLine(statedata);

                                            BelmerelApplicationBase.Current.LogMessage(sb.ToString());
                                        }
                                    }
                                    catch { }

                                    return false;
                                }
                            }

                            foreach (var pair in _frameStates.ToArray())
                            {
                                INavigationService outFrame = null;
                                if (pair.Key.TryGetTarget(out outFrame))
                                {
                                    if (frameStates.ContainsKey(outFrame.Name))
                                    {
                                        _frameStates[pair.Key] = frameStates[outFrame.Name];
                                    }
                                    else
                                    {
                                        _frameStates[pair.Key] = new FrameState();
                                    }
                                }
                            }

                            return true;
                        }
                    }

                    AppState = new Dictionary<string, object>();

                    foreach (var pair in _frameStates.ToArray())
                    {
                        INavigationService outFrame = null;
                        if (pair.Key.TryGetTarget(out outFrame))
                        {
                            _frameStates[pair.Key] = new FrameState();
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    BelmerelApplicationBase.Current.LogException(ex);
                    return false;
                }
            }
        }

        public async Task<Dictionary<String, Object>> LoadLocalSettings()
        {
            Dictionary<String, object> result = null;
            String filename = $"{XamarinFormsApplicationBase.Current.ApplicationName}_LocalSettings";
            if (await XamarinFormsApplicationBase.Current.LocalFolder.FileExistsAsync(filename))
            {
                var file = BelmerelTask.Sync(() => XamarinFormsApplicationBase.Current.LocalFolder.GetFileAsync(filename));
                if (file == null) return result;

                using (Stream stream = await file.OpenForReadingAsync())
                {
                    DataContractSerializer xs = new DataContractSerializer(typeof(Dictionary<String, Object>), KnownTypes.AsEnumerable());
                    result = xs.ReadObject(stream) as Dictionary<String, Object>;
                    stream.Flush();
                }
            }
            return result;
        }

        public async Task SaveLocalSettings(Dictionary<String, Object> settings)
        {
            String filename = $"{XamarinFormsApplicationBase.Current.ApplicationName}_LocalSettings";
            try
            {
                if (await XamarinFormsApplicationBase.Current.LocalFolder.FileExistsAsync(filename))
                {
                    var x = await XamarinFormsApplicationBase.Current.LocalFolder.GetFileAsync(filename);
                    await x.DeleteAsync();
                }
            }
            catch { }

            var file = await XamarinFormsApplicationBase.Current.LocalFolder.CreateFileAsync(filename, CollisionOptions.ReplaceExisting);
            if (file != null)
            {
                using (Stream stream = await file.OpenForWritingAsync())
                {
                    DataContractSerializer xs = new DataContractSerializer(typeof(Dictionary<String, Object>), KnownTypes.AsEnumerable());
                    xs.WriteObject(stream, settings);

                    stream.Flush();
                    stream.Close();
                }
            }
        }

        private const string _stateFilename = "_appState.xml";
    }
}
