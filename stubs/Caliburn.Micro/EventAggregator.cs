// Stand-in for Caliburn.Micro's event aggregator (3.x-style IHandle<T>/Publish* API): delivers messages to subscribed handlers.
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
        bool HandlerExistsFor(Type messageType);
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message, Action<Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        // Subscribers are held weakly, so a forgotten subscriber can still be collected.
        private class Handler
        {
            private readonly WeakReference reference;
            private readonly Dictionary<Type, MethodInfo> methods = new Dictionary<Type, MethodInfo>();

            public Handler(object subscriber)
            {
                reference = new WeakReference(subscriber);
                foreach (var i in subscriber.GetType().GetInterfaces()
                             .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)))
                    methods[i.GetGenericArguments()[0]] = i.GetMethod("Handle");
            }

            public object Subscriber => reference.Target;

            public bool Handles(Type messageType) => methods.Keys.Any(t => t.IsAssignableFrom(messageType));

            // Returns false once the subscriber is gone.
            public bool Deliver(object message)
            {
                var target = reference.Target;
                if (target == null) return false;
                foreach (var pair in methods.Where(p => p.Key.IsInstanceOfType(message)))
                    pair.Value.Invoke(target, new[] { message });
                return true;
            }
        }

        private readonly List<Handler> handlers = new List<Handler>();

        public bool HandlerExistsFor(Type messageType)
        {
            lock (handlers) return handlers.Any(h => h.Subscriber != null && h.Handles(messageType));
        }

        public void Subscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                if (handlers.Any(h => h.Subscriber == subscriber)) return;
                handlers.Add(new Handler(subscriber));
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
    }

    public static class EventAggregatorExtensions
    {
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message) =>
            eventAggregator.Publish(message, action => action());

        public static void PublishOnBackgroundThread(this IEventAggregator eventAggregator, object message) =>
            eventAggregator.Publish(message, action => Task.Run(action));

        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message) =>
            eventAggregator.Publish(message, Execute.OnUIThread);

        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message) =>
            eventAggregator.Publish(message, Execute.BeginOnUIThread);

        public static Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            Task task = null;
            eventAggregator.Publish(message, action => task = Execute.OnUIThreadAsync(action));
            return task;
        }
    }
}
