using System;
using System.Collections.Generic;
using DralaRia.Core.Logging;

namespace DralaRia.Core.Events
{
    /// <summary>
    /// Synchronous bus: Publish runs every handler of the event's type, in the order they
    /// subscribed, before it returns.
    /// </summary>
    public sealed class EventBus : IEventBus
    {
        private readonly ILog _log;
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public EventBus(ILog log)
        {
            _log = log ?? NullLog.Instance;
        }

        /// <summary>
        /// Works on a copy of the list, so a handler may subscribe or unsubscribe while it runs.
        /// A handler that throws is logged and the others still run.
        /// </summary>
        public void Publish<T>(T e) where T : IGameEvent
        {
            if (!_handlers.TryGetValue(typeof(T), out var list) || list.Count == 0) return;
            foreach (var handler in list.ToArray())
            {
                try
                {
                    ((Action<T>)handler)(e);
                }
                catch (Exception ex)
                {
                    _log.Error($"{typeof(T).Name} handler failed: {ex}");
                }
            }
        }

        public IDisposable Subscribe<T>(Action<T> handler) where T : IGameEvent
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            if (!_handlers.TryGetValue(typeof(T), out var list))
                _handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
            return new Subscription(() => list.Remove(handler));
        }

        private sealed class Subscription : IDisposable
        {
            private Action _remove;

            public Subscription(Action remove) { _remove = remove; }

            /// <summary>Only the first call removes anything.</summary>
            public void Dispose()
            {
                _remove?.Invoke();
                _remove = null;
            }
        }
    }
}
