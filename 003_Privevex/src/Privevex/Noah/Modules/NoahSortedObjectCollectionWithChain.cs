using System;
using System.Reflection;

namespace Privevex.Noah.Modules
{
    public abstract class NoahSortedObjectCollectionWithChain<T, P> : NoahObjectCollectionWithChain<T, P>
        where T : NoahObjectBase, IChain, IComparable<T>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal NoahSortedObjectCollectionWithChain()
        {
        }

        protected NoahSortedObjectCollectionWithChain(P parent)
        {
            base.Parent = parent;
        }

        /// <summary>
        /// Keeps items in ascending CompareTo order; appends when the list is empty or the item
        /// sorts after the last item, else binary-searches.
        /// </summary>
        private void AddSorted(T item)
        {
            if (base.items.Count == 0)
            {
                base.items.Add(item);
            }
            else if (item.CompareTo(base.items[base.items.Count - 1]) > 0)
            {
                base.items.Add(item);
            }
            else
            {
                int start = 0;
                int end = base.items.Count - 1;
                // Stops when start and end are adjacent; for example, with 5 items start 0 and end
                // 4 probe 2, then narrow to one pair.
                while (end - start > 1)
                {
                    int probe = start + (end - start) / 2;
                    int probeCompareResult = item.CompareTo(base.items[probe]);
                    if (probeCompareResult == 0)
                    {
                        // An equal item goes before the matching probe, though not necessarily
                        // before every equal item.
                        base.items.Insert(probe, item);
                        return;
                    }
                    if (probeCompareResult < 0)
                    {
                        end = probe;
                    }
                    else
                    {
                        start = probe;
                    }
                }

                // Only start is compared, so an item sorting after end is still put ahead of end.
                if (item.CompareTo(base.items[start]) <= 0)
                {
                    base.items.Insert(start, item);
                }
                else
                {
                    base.items.Insert(start + 1, item);
                }
            }
        }

        protected internal override void Add(T item)
        {
            this.AddSorted(item);
            // The filtered view is refreshed after every insert so it reflects the new order.
            this.UpdateFilteredCollection();
        }
    }
}
