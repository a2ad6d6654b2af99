/*
 * Keeps chain handlers in ascending CompareTo order as they are added. Because the inherited
 * HandleRequest walks from the end of the list, the handler that compares highest is asked first.
 */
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
        /// Keeps items in ascending CompareTo order (NoahSortedObjectCollection.AddSorted).
        /// </summary>
        private void AddSorted(T item)
        {
            NoahSortedObjectCollection<T>.AddSorted(base.items, item);
        }

        protected internal override void Add(T item)
        {
            // Runs after the sorted insert so the refresh sees the new item.
            this.AddSorted(item);
            this.UpdateFilteredCollection();
        }
    }
}
