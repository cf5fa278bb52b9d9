using System;

namespace DralaRia.Core.Events
{
    public interface IEventBus
    {
        void Publish<T>(T e) where T : IGameEvent;

        /// <summary>
        /// Disposing the returned handle unsubscribes the handler.
        /// </summary>
        IDisposable Subscribe<T>(Action<T> handler) where T : IGameEvent;
    }
}
