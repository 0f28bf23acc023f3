using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.Shared
{
    /// <summary>
    /// The view model of a page. A logic declares its navigation parameters in Initialize; the
    /// page fills them before LoadDataAsync, and SaveState/LoadState carry them in the page
    /// state, so a restored logic has them again. It is its page's binding context, so it tells
    /// the bindings of the values that change.
    /// </summary>
    public abstract class ViewLogicBase : INotifyPropertyChanged
    {
        private const string ParameterStatePrefix = "VLParameter_";

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The page's handler for the requests this logic raises; null while the page is not shown.
        /// </summary>
        public Func<ViewRequestArgs, Task> ViewActionRequestTarget { get; set; }

        public object CommunicationBag { get; set; }

        /// <summary>
        /// The view ID of the page the user came from.
        /// </summary>
        public string NavigatedFromView { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string VLName
        {
            get { return GetType().Name; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void SaveState(Dictionary<string, object> state)
        {
            foreach (var pair in Parameters)
                state[ParameterStatePrefix + pair.Key] = pair.Value;
        }

        public virtual void LoadState(Dictionary<string, object> state)
        {
            foreach (var key in new List<string>(Parameters.Keys))
            {
                object value;
                if (state.TryGetValue(ParameterStatePrefix + key, out value))
                    Parameters[key] = (string)value;
            }
        }

        public virtual Task LoadDataAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task RefreshDataAsync()
        {
            return Task.CompletedTask;
        }

        public virtual void EnableDisable()
        {
        }

        /// <summary>
        /// Answers whether the page may be left.
        /// </summary>
        public virtual Task<bool> NavigatingFromAsync(bool isBackNavigation)
        {
            return Task.FromResult(true);
        }

        public virtual void NavigatedFrom(bool isBackNavigation)
        {
        }

        public virtual void NavigatedTo(bool isBackNavigation)
        {
        }
    }

    /// <summary>
    /// Registers a page type under a view ID for the given device forms and platforms.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ViewRegistrationAttribute : Attribute
    {
        public ViewRegistrationAttribute(string viewID, DeviceFormEnum deviceForm, DevicePlatformEnum devicePlatform)
        {
            ViewID = viewID;
            DeviceForm = deviceForm;
            DevicePlatform = devicePlatform;
        }

        public string ViewID { get; }
        public DeviceFormEnum DeviceForm { get; }
        public DevicePlatformEnum DevicePlatform { get; }
    }

    public class ViewLogicStateSerializationException : Exception
    {
        public ViewLogicStateSerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
