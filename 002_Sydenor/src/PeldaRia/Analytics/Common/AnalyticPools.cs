using System.Collections.Generic;
using System.Linq;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics.Common
{
    /// <summary>
    /// Reuses analytics items: Get hands out a cleared one named as asked, Return takes it back (a second return of
    /// the same item is ignored).
    /// </summary>
    public abstract class AnalyticItemPool<T> where T : class, IAnalyticItem, new()
    {
        private readonly Stack<T> free = new Stack<T>();
        private readonly HashSet<T> taken = new HashSet<T>(ReferenceEqualityComparer.Instance);

        public int Size
        {
            get { lock (free) return free.Count; }
        }

        public T Get(string name)
        {
            lock (free)
            {
                var item = free.Count > 0 ? free.Pop() : new T();
                Reset(item);
                item.Name = name;
                taken.Add(item);
                return item;
            }
        }

        public void Return(T item)
        {
            if (item == null) return;
            lock (free)
            {
                if (!taken.Remove(item)) return;
                free.Push(item);
            }
        }

        /// <summary>
        /// Whether an item of that name and hash is handed out and not yet returned.
        /// </summary>
        public bool Contains(string name, int hashId)
        {
            lock (free) return taken.Any(x => x.Name == name && x.GetHashCode() == hashId);
        }

        protected abstract void Reset(T item);
    }

    public class AnalyticEventPool : AnalyticItemPool<AnalyticEvent>, IAnalyticEventPool
    {
        protected override void Reset(AnalyticEvent item)
        {
            item.Parameters.Clear();
            item.Version = null;
            item.UniqueId = null;
        }
    }

    public class AnalyticContextPool : AnalyticItemPool<AnalyticContext>, IAnalyticContextPool
    {
        protected override void Reset(AnalyticContext item)
        {
            item.Parameters.Clear();
            item.ApplyFor.Clear();
            item.Version = null;
        }
    }
}
