using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.Shared
{
    /// <summary>
    /// Base of the arguments of every broadcast event; the type of the arguments is the event.
    /// </summary>
    public abstract class BroadcastEventArgs
    {
        protected BroadcastEventArgs()
        {
        }
    }

    /// <summary>
    /// Application wide events: listeners subscribe for an argument type and are called for
    /// every event fired with it.
    /// </summary>
    public class EventBroadcaster
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public static EventBroadcaster Current { get; } = new EventBroadcaster();

        public void Subscribe<T>(Action<T> handler) where T : BroadcastEventArgs
        {
            lock (_handlers)
            {
                if (!_handlers.ContainsKey(typeof(T)))
                    _handlers[typeof(T)] = new List<Delegate>();
                _handlers[typeof(T)].Add(handler);
            }
        }

        public void Unsubscribe<T>(Action<T> handler) where T : BroadcastEventArgs
        {
            lock (_handlers)
            {
                if (_handlers.ContainsKey(typeof(T)))
                    _handlers[typeof(T)].Remove(handler);
            }
        }

        /// <summary>
        /// Calls the handlers subscribed for T on the given scheduler.
        /// </summary>
        public Task FireEventAsync<T>(T args, TaskScheduler scheduler) where T : BroadcastEventArgs
        {
            Action<T>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ContainsKey(typeof(T)) ? _handlers[typeof(T)].Cast<Action<T>>().ToArray() : new Action<T>[0];
            }

            return Task.Factory.StartNew(() =>
            {
                foreach (var handler in handlers)
                    handler(args);
            }, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }
    }
}
