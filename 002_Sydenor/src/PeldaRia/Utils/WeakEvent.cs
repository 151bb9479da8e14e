/*
 * Keeps each subscribed delegate as a weak reference to its target plus its MethodInfo, so
 * subscribing never keeps the target alive. The + and - operators edit that list under a lock on
 * it. GetInvocationList drops entries whose target was collected and rebuilds delegates of type T,
 * which Invoke then calls one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeldaRia.Utils
{
    /// <summary>
    /// An event that does not keep its subscribers alive: a handler whose target was collected is
    /// dropped. Used with += and -= like a delegate field.
    /// </summary>
    public sealed class WeakEvent<T> where T : Delegate
    {
        private readonly List<(WeakReference Target, MethodInfo Method)> handlers = new List<(WeakReference, MethodInfo)>();

        public static WeakEvent<T> operator +(WeakEvent<T> weakEvent, T handler)
        {
            // Adding to a null event creates one, so a field left null can take += directly.
            weakEvent ??= new WeakEvent<T>();
            if (handler != null)
            {
                lock (weakEvent.handlers)
                {
                    foreach (var d in handler.GetInvocationList())
                    {
                        // A multicast delegate is split into one entry per method. A static method
                        // has no target, is held as null and is never dropped.
                        weakEvent.handlers.Add((d.Target == null ? null : new WeakReference(d.Target), d.Method));
                    }
                }
            }
            return weakEvent;
        }

        public static WeakEvent<T> operator -(WeakEvent<T> weakEvent, T handler)
        {
            if (weakEvent == null || handler == null)
            {
                return weakEvent;
            }
            lock (weakEvent.handlers)
            {
                foreach (var d in handler.GetInvocationList())
                {
                    // Removes the last matching entry, so a handler added twice needs two
                    // removals. An entry whose target was collected matches nothing.
                    var index = weakEvent.handlers.FindLastIndex(h => h.Method == d.Method && (h.Target == null ? d.Target == null : ReferenceEquals(h.Target.Target, d.Target)));
                    if (index >= 0)
                    {
                        weakEvent.handlers.RemoveAt(index);
                    }
                }
            }
            return weakEvent;
        }

        /// <summary>
        /// The handlers whose targets are alive, in the order they were added.
        /// </summary>
        public void RemoveAllHandlers()
        {
            lock (handlers)
            {
                handlers.Clear();
            }
        }

        public Delegate[] GetInvocationList()
        {
            lock (handlers)
            {
                handlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                // With throwOnBindFailure false, CreateDelegate yields null when binding fails,
                // and the Where drops those entries.
                return handlers
                    .Select(h => h.Target == null ? Delegate.CreateDelegate(typeof(T), h.Method) : Delegate.CreateDelegate(typeof(T), h.Target.Target, h.Method, false))
                    .Where(d => d != null)
                    .ToArray();
            }
        }

        public void Invoke(params object[] args)
        {
            // Works on a copy made under the lock, so handlers may subscribe or unsubscribe while
            // it runs. A handler's exception comes out of DynamicInvoke wrapped in
            // TargetInvocationException, and the remaining handlers are skipped.
            foreach (var handler in GetInvocationList())
            {
                handler.DynamicInvoke(args);
            }
        }
    }
}
