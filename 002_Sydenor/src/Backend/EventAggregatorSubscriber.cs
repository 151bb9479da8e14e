using System;
using Caliburn.Micro;

namespace Sydenor.Backend
{
    /// <summary>
    /// Subscribes itself to the event aggregator (the app's one when none is given) on creation,
    /// with subscribeOnUIThread from the UI thread, and unsubscribes on Dispose.
    /// </summary>
    public abstract class EventAggregatorSubscriber : IDisposable
    {
        protected IEventAggregator messenger;

        protected bool Disposed { get; private set; }

        protected EventAggregatorSubscriber(IEventAggregator messenger = null, bool subscribeOnUIThread = false)
        {
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();
            if (subscribeOnUIThread)
                Execute.BeginOnUIThread(() =>
                {
                    if (!Disposed)
                        this.messenger?.Subscribe(this);
                });
            else
                this.messenger?.Subscribe(this);
        }

        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;
            DoDisposeManaged();
            DoDisposeUnmanaged();
            GC.SuppressFinalize(this);
        }

        protected virtual void DoDisposeManaged()
        {
            messenger?.Unsubscribe(this);
        }

        protected virtual void DoDisposeUnmanaged()
        {
        }
    }
}
