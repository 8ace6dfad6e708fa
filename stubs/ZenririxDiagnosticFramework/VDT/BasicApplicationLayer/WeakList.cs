// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: a shared list that does not keep its items alive).
using System;
using System.Collections.Generic;

namespace VDT.BasicApplicationLayer
{
    /// <summary>
    /// A thread-safe list of weak references: it remembers objects (workers, windows, links)
    /// without keeping them from being collected.
    /// </summary>
    internal sealed class WeakList<T> where T : class
    {
        private readonly List<WeakReference> lstItems = new List<WeakReference>();

        /// <summary>Remembers the item (null is ignored) and forgets the collected ones.</summary>
        public void Add(T item)
        {
            if (item == null)
            {
                return;
            }
            lock (lstItems)
            {
                lstItems.RemoveAll(w => !w.IsAlive);
                lstItems.Add(new WeakReference(item));
            }
        }

        /// <summary>The remembered items still alive; bForget forgets all of them.</summary>
        public List<T> Alive(bool bForget)
        {
            List<T> items = new List<T>();
            lock (lstItems)
            {
                foreach (WeakReference reference in lstItems)
                {
                    T item = reference.Target as T;
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                if (bForget)
                {
                    lstItems.Clear();
                }
            }
            return items;
        }
    }
}
