/*
 * Holds a patient's sessions and lets one session filter be set on them. Setting the filter puts a
 * match predicate on each session's action collection, or sets it to null. The Filter setter
 * checks the value, links the filter back to this collection and then calls ApplyFilter, both
 * under the same lock; this works because a C# lock can be taken again by the thread that holds
 * it. A clone copies the filter reference, the item list and the parent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CommonUtil;
using log4net;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Collection of visit objects.
    /// </summary>
    public sealed class Sessions : NoahSortedObjectCollectionWithChain<Session, Patient>
    {
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        internal Sessions()
        {
            // Intentionally left empty.
        }
        /// <summary>
        /// The list is copied, so adding or removing items in one collection leaves the other
        /// unchanged, but the Session objects and the filter object are shared with the original.
        /// </summary>
        internal Sessions(Sessions clone)
        {
            filter = clone.filter;

            if (clone.items != null)
            { 
                items = new List<Session>(clone.items);
            }

            Parent = clone.Parent;
        }

        private SessionFilter filter = null;

        private readonly object syncRoot = new object();


        internal void ApplyFilter(SessionFilter sessionFilter)
        {
            lock (syncRoot)
            {
                filter = sessionFilter;

                // Sessions whose Actions is null are skipped and keep no predicate.
                foreach (Session session in this)
                {
                    if (session.Actions != null)
                    {
                        if (sessionFilter != null)
                        {
                            // The logging only describes the filter and changes nothing that is
                            // applied; it repeats once for each session that has actions.
                            if (Log.IsInfoEnabled)
                            {
                                if (sessionFilter.Module != null)
                                {
                                    Log.InfoFormat(Translation.MapString(39054),
	                                   sessionFilter.Module.Id);
                                }
                                else
                                {
                                    Log.Info(Translation.MapString(39122));
                                }

                                if (sessionFilter.DataTypes != null)
                                {
                                    Log.InfoFormat(Translation.MapString(39192),
	                                   sessionFilter.DataTypes.Count);

                                    foreach (DataType dataType in sessionFilter.DataTypes)
                                    {
                                       Log.InfoFormat(Translation.MapString(39272),
	                                      dataType.Code, dataType.Format);
                                     }
                                }
                               
                                Log.Info(Translation.MapString(39362));
                            }

                            // Filter reads the field that was just set under this lock, so the
                            // delegate binds IsMatch on the same SessionFilter instance that was
                            // passed in.
                            session.Actions.FilterPredicate = new Predicate<Action>(Filter.IsMatch);
                        }
                        else
                        {
                            // With a null filter, every session that has actions gets a null
                            // predicate.
                            Log.Info(Translation.MapString(39432));
                            session.Actions.FilterPredicate = null;
                        }
                    }
                }
               
            }
           
        }
        
        /// <summary>
        /// The filter to use on the Sessions collection.
        /// </summary>
        public SessionFilter Filter
        {
            get
            {
                lock (syncRoot)
                {
                    return filter;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    // Null, or a filter with neither Module nor DataTypes, clears the predicates
                    // and stores null, so Filter then reads back null rather than the empty
                    // filter.
                    if (value == null)
                    {
                        ApplyFilter(null);
                        filter = null;

                        return;
                    }

                    if (value.Module == null && value.DataTypes == null)
                    {
                        ApplyFilter(null);
                        filter = null;

                        return;
                    }

                    // The filter gets its back-reference to this collection before its IsMatch is
                    // handed to the sessions.
                    value.Sessions = this;
                    filter = value;

                    ApplyFilter(value);
                    
                }
            }
        }
    }


}
