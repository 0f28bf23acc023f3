using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.Shared
{
    /// <summary>
    /// Base of every BELMEREL application. The instance the host creates becomes Current.
    /// </summary>
    public abstract class BelmerelApplicationBase
    {
        private readonly List<Type> _knownTypes = new List<Type>();

        protected BelmerelApplicationBase()
        {
            Current = this;
        }

        public static BelmerelApplicationBase Current { get; protected set; }

        /// <summary>
        /// Set while the application is active.
        /// </summary>
        public ManualResetEvent ApplicationAliveEvent { get; } = new ManualResetEvent(false);

        /// <summary>
        /// Scheduler of the thread that called Initialize, the UI thread.
        /// </summary>
        public TaskScheduler UITaskScheduler { get; private set; }

        public virtual string ApplicationName
        {
            get { return GetType().Assembly.GetName().Name; }
        }

        public virtual bool IsDebugMode
        {
            get { return false; }
        }

        /// <summary>
        /// Types the state serializers must know besides the ones they are created for.
        /// </summary>
        public List<Type> KnownTypes
        {
            get { return _knownTypes; }
        }

        public void AddToKnownTypes(Type type)
        {
            lock (_knownTypes)
            {
                if (!_knownTypes.Contains(type))
                    _knownTypes.Add(type);
            }
        }

        /// <summary>
        /// Must be called on the UI thread.
        /// </summary>
        public virtual void Initialize()
        {
            UITaskScheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
        }

        public virtual void Shutdown()
        {
            ApplicationAliveEvent.Reset();
        }

        /// <summary>
        /// Gives the default text when no translation or an empty one is found.
        /// </summary>
        public string GetStringTranslation(string stringName, string defaultText)
        {
            string translatedText;
            if (OnGetStringTranslation(stringName, out translatedText) && !string.IsNullOrEmpty(translatedText))
                return translatedText;

            return defaultText;
        }

        /// <summary>
        /// The base holds no translations.
        /// </summary>
        protected virtual bool OnGetStringTranslation(string stringName, out string translatedText)
        {
            translatedText = null;
            return false;
        }

        public void LogException(Exception ex)
        {
            AppendLogFile(string.Format("{0:O} {1}", DateTime.Now, ex));
        }

        public void LogMessage(string message)
        {
            AppendLogFile(string.Format("{0:O} {1}", DateTime.Now, message));
        }

        protected abstract Task AppendLogFile(string logMessage);

        /// <summary>
        /// Logs the exception and marks the application as failed. Returns whether the exception
        /// was handled; the base handles none.
        /// </summary>
        public virtual bool HandleUnhandledException(Exception ex)
        {
            LogException(ex);
            BelmerelTask.Sync(() => SetAppFailedFlag());
            return false;
        }

        public abstract Task SetAppFailedFlag();

        public abstract Task ClearAppFailedFlag();

        public abstract Task<bool> DidAppFailed();
    }
}
