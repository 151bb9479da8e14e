// Stand-in for Caliburn.Micro's event aggregator (3.x-style IHandle<T>/Publish* API; Publish* and SubscribeBeginOnUIThread are members, as the callers use them without the namespace): delivers messages to subscribed handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IHandle { }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Subscribe(object subscriber, Action<Action> marshal);
        void Unsubscribe(object subscriber);
        void Publish(object message, Action<Action> marshal);
        void SubscribeBeginOnUIThread(object subscriber);
        void PublishOnCurrentThread(object message);
        void PublishOnBackgroundThread(object message);
        void PublishOnUIThread(object message);
        void BeginPublishOnUIThread(object message);
        Task PublishOnUIThreadAsync(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        // Subscribers are held weakly, so a forgotten subscriber can still be collected.
        private class Handler
        {
            private readonly WeakReference reference;
            private readonly Action<Action> marshal;
            private readonly Dictionary<Type, MethodInfo> methods = new Dictionary<Type, MethodInfo>();

            public Handler(object subscriber, Action<Action> marshal)
            {
                reference = new WeakReference(subscriber);
                this.marshal = marshal;
                foreach (var i in subscriber.GetType().GetInterfaces()
                             .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)))
                    methods[i.GetGenericArguments()[0]] = i.GetMethod("Handle");
            }

            public object Subscriber => reference.Target;

            // Returns false once the subscriber is gone. A subscriber with its own marshal gets the
            // message on that thread; the others on the publisher's.
            public bool Deliver(object message)
            {
                var target = reference.Target;
                if (target == null) return false;
                var matching = methods.Where(p => p.Key.IsInstanceOfType(message)).Select(p => p.Value).ToList();
                if (matching.Count == 0) return true;
                void Invoke()
                {
                    foreach (var method in matching) method.Invoke(target, new[] { message });
                }
                if (marshal != null) marshal(Invoke);
                else Invoke();
                return true;
            }
        }

        private readonly List<Handler> handlers = new List<Handler>();

        public void Subscribe(object subscriber) => Subscribe(subscriber, null);

        /// <summary>
        /// Caliburn.Micro 3.x has no per-subscriber marshal, so its handlers run wherever Publish's
        /// marshal puts them. This stub also runs the subscriber's own marshal, inside the
        /// publisher's.
        /// </summary>
        public void Subscribe(object subscriber, Action<Action> marshal)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                if (handlers.Any(h => h.Subscriber == subscriber)) return;
                handlers.Add(new Handler(subscriber, marshal));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (handlers) handlers.RemoveAll(h => h.Subscriber == subscriber);
        }

        public void Publish(object message, Action<Action> marshal)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            Handler[] toNotify;
            lock (handlers) toNotify = handlers.ToArray();
            marshal(() =>
            {
                var dead = toNotify.Where(h => !h.Deliver(message)).ToList();
                if (dead.Count > 0)
                    lock (handlers) handlers.RemoveAll(dead.Contains);
            });
        }

        // The subscriber's handlers run on the UI thread, posted there without waiting.
        public void SubscribeBeginOnUIThread(object subscriber) => Subscribe(subscriber, Execute.BeginOnUIThread);

        public void PublishOnCurrentThread(object message) => Publish(message, action => action());

        public void PublishOnBackgroundThread(object message) => Publish(message, action => Task.Run(action));

        public void PublishOnUIThread(object message) => Publish(message, Execute.OnUIThread);

        public void BeginPublishOnUIThread(object message) => Publish(message, Execute.BeginOnUIThread);

        public Task PublishOnUIThreadAsync(object message)
        {
            Task task = null;
            Publish(message, action => task = Execute.OnUIThreadAsync(action));
            return task;
        }
    }

    public static class EventAggregatorExtensions
    {
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message) => eventAggregator.PublishOnUIThread(message);
    }
}
