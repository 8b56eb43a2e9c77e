using System.Collections.Specialized;
using System.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>Raises collection changes to subscribers that the source does not keep alive.</summary>
    public interface INotifyWeakCollectionChanged
    {
        event NotifyCollectionChangedEventHandler WeakCollectionChanged;
    }

    /// <summary>
    /// The subscribers of a weak collection-changed event: each handler is held through a weak
    /// reference to its target, and handlers whose target is gone are dropped when raised.
    /// </summary>
    public sealed class WeakCollectionChangedSource
    {
        private readonly List<(WeakReference Target, MethodInfo Method)> handlers = new List<(WeakReference, MethodInfo)>();

        public void Add(NotifyCollectionChangedEventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (handlers)
            {
                foreach (NotifyCollectionChangedEventHandler single in handler.GetInvocationList())
                {
                    handlers.Add((single.Target == null ? null : new WeakReference(single.Target), single.Method));
                }
            }
        }

        public void Remove(NotifyCollectionChangedEventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (handlers)
            {
                foreach (NotifyCollectionChangedEventHandler single in handler.GetInvocationList())
                {
                    int index = handlers.FindIndex(h => h.Method == single.Method && (h.Target == null ? single.Target == null : ReferenceEquals(h.Target.Target, single.Target)));
                    if (index >= 0)
                    {
                        handlers.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>Calls the handlers whose target is still alive.</summary>
        public void Raise(object sender, NotifyCollectionChangedEventArgs e)
        {
            (WeakReference Target, MethodInfo Method)[] current;
            lock (handlers)
            {
                handlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                current = handlers.ToArray();
            }

            foreach (var (target, method) in current)
            {
                object instance = target?.Target;
                if (target != null && instance == null)
                {
                    continue;
                }

                method.Invoke(instance, new object[] { sender, e });
            }
        }
    }
}
