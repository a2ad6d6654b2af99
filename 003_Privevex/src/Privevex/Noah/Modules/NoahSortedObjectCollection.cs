using System;
using System.Collections.Generic;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A NoahObjectCollection that keeps its items in ascending CompareTo order.
    /// </summary>
    public abstract class NoahSortedObjectCollection<T> : NoahObjectCollection<T>
        where T : NoahObjectBase, IComparable<T>
    {
        protected NoahSortedObjectCollection()
        {
        }

        /// <summary>
        /// Keeps items in ascending CompareTo order; appends when the list is empty or the item
        /// sorts after the last item, else binary-searches.
        /// </summary>
        internal static void AddSorted(List<T> items, T item)
        {
            if (items.Count == 0)
            {
                items.Add(item);
            }
            else if (item.CompareTo(items[items.Count - 1]) > 0)
            {
                items.Add(item);
            }
            else
            {
                int start = 0;
                int end = items.Count - 1;
                // Stops when start and end are adjacent; for example, with 5 items start 0 and end
                // 4 probe 2, then narrow to one pair.
                while (end - start > 1)
                {
                    int probe = start + (end - start) / 2;
                    int probeCompareResult = item.CompareTo(items[probe]);
                    if (probeCompareResult == 0)
                    {
                        // An equal item goes before the matching probe, though not necessarily
                        // before every equal item.
                        items.Insert(probe, item);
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
                if (item.CompareTo(items[start]) <= 0)
                {
                    items.Insert(start, item);
                }
                else
                {
                    items.Insert(start + 1, item);
                }
            }
        }

        protected internal override void Add(T item)
        {
            AddSorted(this.items, item);
            this.UpdateFilteredCollection();
        }
    }
}
