// Stands in for Mono.Android's runtime glue (Android.Runtime): Java object casts, the unhandled
// exception event the runtime raises, and the resource id update.
using System;

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public bool Handled { get; set; }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// What the runtime does when an exception reaches it unhandled: asks the subscribers and
        /// returns whether one handled it.
        /// </summary>
        public static bool RaiseUnhandledException(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>The ids are the designer's own here; there is no app resource table to take others from.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
