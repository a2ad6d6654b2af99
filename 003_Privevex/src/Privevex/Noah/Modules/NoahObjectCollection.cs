using System;
using System.Collections;
using System.Collections.Generic;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// List of NoahObjectBase items. While a FilterPredicate is set, Count, the indexer and the
    /// enumerator show only the items it accepts; the predicate is evaluated on every read, so a
    /// later change to the filter object it is bound to takes effect without reapplying it.
    /// Adding and removing stay internal: the public collections reach the server first.
    /// </summary>
    public abstract class NoahObjectCollection<T> : IEnumerable<T>
        where T : NoahObjectBase
    {
        protected List<T> items = new List<T>();

        /// <summary>
        /// The items that pass FilterPredicate, rebuilt by UpdateFilteredCollection; null while
        /// no predicate is set.
        /// </summary>
        protected List<T> filteredItems;

        private Predicate<T> filterPredicate;

        protected NoahObjectCollection()
        {
        }

        internal Predicate<T> FilterPredicate
        {
            get { return this.filterPredicate; }
            set
            {
                this.filterPredicate = value;
                this.UpdateFilteredCollection();
            }
        }

        /// <summary>
        /// The items a reader sees: all of them, or the filtered ones while a predicate is set.
        /// </summary>
        private List<T> Visible
        {
            get
            {
                if (this.filterPredicate == null)
                {
                    return this.items;
                }
                this.UpdateFilteredCollection();
                return this.filteredItems;
            }
        }

        protected internal void UpdateFilteredCollection()
        {
            this.filteredItems = this.filterPredicate == null ? null : this.items.FindAll(this.filterPredicate);
        }

        public int Count
        {
            get { return this.Visible.Count; }
        }

        public T this[int index]
        {
            get { return this.Visible[index]; }
        }

        /// <summary>
        /// The item with this id, or null. With onlyVisible set, an item hidden by the filter is
        /// not found.
        /// </summary>
        public T Get(int id, bool onlyVisible)
        {
            return (onlyVisible ? this.Visible : this.items).Find(item => item.Id == id);
        }

        protected internal virtual void Add(T item)
        {
            this.items.Add(item);
            this.UpdateFilteredCollection();
        }

        protected internal bool Remove(T item)
        {
            bool removed = this.items.Remove(item);
            this.UpdateFilteredCollection();
            return removed;
        }

        protected internal bool Remove(int id)
        {
            return this.Remove(this.Get(id, false));
        }

        /// <summary>
        /// Removes the item that the indexer shows at this index.
        /// </summary>
        protected internal void RemoveAt(int index)
        {
            this.Remove(this.Visible[index]);
        }

        protected internal void Clear()
        {
            this.items.Clear();
            this.UpdateFilteredCollection();
        }

        /// <summary>
        /// Enumerates a snapshot, so handlers may change the collection while a caller loops.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new List<T>(this.Visible).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
