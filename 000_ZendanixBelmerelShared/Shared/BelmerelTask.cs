using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.Shared
{
    /// <summary>
    /// Runs asynchronous work to its end from synchronous code. On a thread with a
    /// synchronization context (the UI thread) the work runs on the thread pool, so waiting does
    /// not deadlock; elsewhere it runs on the calling thread.
    /// </summary>
    public static class BelmerelTask
    {
        public static T Sync<T>(Func<Task<T>> func)
        {
            return (SynchronizationContext.Current == null ? func() : Task.Run(func)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gives the default value when the work fails.
        /// </summary>
        public static T Sync<T>(Func<Task<T>> func, T defaultValue)
        {
            try
            {
                return Sync(func);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static void Sync(Func<Task> func)
        {
            (SynchronizationContext.Current == null ? func() : Task.Run(func)).GetAwaiter().GetResult();
        }

        public static T Sync<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        public static void Sync(this Task task)
        {
            task.GetAwaiter().GetResult();
        }
    }
}
