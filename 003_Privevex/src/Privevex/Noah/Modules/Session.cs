/*
 * Keeps a client-side mirror of one server session and keeps its action collection in step with
 * events from the server. A Sessions collection owns each Session. The constructor reads the
 * session id from the server session for the current client instance, and the caller fills Actions
 * afterwards. Events come in through IChain.HandleRequest, which ignores events for other session
 * ids; for known event types it fetches and adds actions, reparses control info, removes actions
 * or raises change notifications. After a removal, ResolveReferencedActions drops the removed id
 * from the cached references of actions in every sibling session, and CreateDate, read lazily
 * once, orders sessions in CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privevex.Noah.ClientIF;
using log4net;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Preop 과정에서 생성되는 Job을 가지고 있다.
    /// </summary>
    public sealed class Session : NoahObjectBase, IChain, IComparable<Session>
    {
        /// <summary>
        /// Prefix of the debug message written when ResolveReferencedActions starts; the message
        /// text is appended to it by string concatenation.
        /// </summary>
        readonly string m_strLogPrefixStart =
            "In AbstractSession::GotEvent. {0} event for {1} action of {2} session";
        /// <summary>
        /// Prefix of the matching exit message, written from the finally block so it is logged even
        /// when the scan throws.
        /// </summary>
        readonly string m_strLogPrefixExit =
            "In AbstractSession::GotEvent. {0} event for {1} action of {2} session";

        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        static readonly ILog m_oLog = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Server-side counterpart that supplies the id, the create date and, through GetAction,
        /// every action added in HandleRequest.
        /// </summary>
        ISession serverSession_ = null;

        /// <summary>
        /// Re-exposes the base Id so only this assembly can set it; HandleRequest compares it with
        /// each event's SessionId and CompareTo uses it as the tie-break.
        /// </summary>
        public int Id
        {
            get { return base.Id; }
            internal set { base.Id = value; }
        }

        /// <summary>
        /// Owning collection; ResolveReferencedActions scans every session in it, so a null parent
        /// means nothing is scanned.
        /// </summary>
        Sessions parent_;

        /// <summary>
        /// Stays null until the caller assigns Actions or an add, update or item-value event
        /// creates it.
        /// </summary>
        Actions actions_;

        /// <summary>
        /// Mirrors a server session; its Actions are filled by the caller.
        /// </summary>
        internal Session(ISession serverSession, Sessions parent)
        {
            serverSession_ = serverSession;
            parent_ = parent;
            // ClientContext.GetCurrent() must be available here, because the id is read per client
            // instance.
            Id = serverSession.ID(ClientContext.GetCurrent().InstanceId);
        }

        /// <summary>
        /// Records which lazily read properties are already known; only the presence of a key is
        /// checked, never its value.
        /// </summary>
        readonly Dictionary<string, bool> m_dicLoadedProperties = new Dictionary<string, bool>();

        /// <summary>
        /// Action을 가지고 있는 Collection
        /// </summary>
        public Actions Actions
        {
            get { return actions_; }
            internal set { actions_ = value; }
        }

        /// <summary>
        /// Session 생성 날짜
        /// </summary>
        public DateTime CreateDate
        {
            get
            {
                if (m_dicLoadedProperties.ContainsKey("CreateDate") == false)
                {
                    // Without a server session the date is MinValue. It is still marked as loaded, so
                    // a server session assigned later is not asked for the date.
                    createDate_ = (serverSession_ != null ? serverSession_.CreateDate(ClientContext.GetCurrent().InstanceId) : DateTime.MinValue);
                    m_dicLoadedProperties["CreateDate"] = true;
                }

                return createDate_;
            }

            // Marking the property as loaded here means the getter never asks the server for the
            // date afterwards.
            internal set
            {
                createDate_ = value;
                m_dicLoadedProperties["CreateDate"] = true;
            }
        }

        /// <summary>
        /// Backing field for CreateDate; it is only meaningful once "CreateDate" is in the
        /// loaded-properties dictionary.
        /// </summary>
        DateTime createDate_;

        /// <summary>
        /// 관리하는 Sessions 객체
        /// </summary>
        public Sessions Parent { get { return parent_; } }

        /// <summary>
        /// Rewrites CachedReferencedActions on every action of every session in the parent whose
        /// ReferencedActions contain nActionID. For example, references [3, 5, 7] with nActionID 5
        /// become a cache of [3, 7]; references [5] alone give a null cache; references that never
        /// mention 5 leave the cache untouched. ReferencedActions itself is only read.
        /// </summary>
        void ResolveReferencedActions(int nActionID)
        {
            try
            {
                if (m_oLog.IsDebugEnabled == true)
                    m_oLog.Debug(m_strLogPrefixStart + "Start of ResolveReferencedActions()");

                // A null parent gives a size of zero, so the outer loop does not run.
                int nSize = parent_ != null ? parent_.Count : 0;
                int nActionSize = 0;
                bool bFound = false;
                List<int> ids = null;

                int i; // count of sessions
                int j; // count of actions on session
                int k; // count of referenced actions on action

                for (i = 0; i < nSize; i++)
                {
                    // Null entries in the parent collection, and sessions without an action
                    // collection yet, are skipped.
                    if (parent_[i] == null || parent_[i].Actions == null) continue;

                    nActionSize = parent_[i].Actions.Count;

                    for (j = 0; j < nActionSize; j++)
                    {
                        int nRefIndex = parent_[i].Actions[j].ReferencedActions == null
                            ? 0
                            : parent_[i].Actions[j].ReferencedActions.Length;

                        // Actions without references cannot point at the removed action, so their
                        // cache is left as it is.
                        if (nRefIndex <= 0) continue;

                        // Reset for each action so the found flag and the remaining ids of one
                        // action do not leak into the next.
                        bFound = false;
                        ids = null;

                        for (k = 0; k < nRefIndex; k++)
                        {
                            if (nActionID == parent_[i].Actions[j].ReferencedActions[k])
                            {
                                bFound = true;
                            }
                            else
                            {
                                if (ids == null)
                                    ids = new List<int>();

                                ids.Add(parent_[i].Actions[j].ReferencedActions[k]);
                            }
                        }

                        // Every occurrence of the id is dropped, so duplicates of it also vanish
                        // from the cache; ids is null when nothing else remained.
                        if (bFound == true)
                        {
                            if (ids != null && ids.Count != 0)
                            {
                                parent_[i].Actions[j].CachedReferencedActions = ids.ToArray();
                            }
                            else
                            {
                                parent_[i].Actions[j].CachedReferencedActions = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (m_oLog.IsDebugEnabled == true)
                    m_oLog.Debug(m_strLogPrefixExit + "Exit of ResolveReferencedActions()");
            }
        }

        /// <summary>
        /// Returns false at once when the event belongs to another session. Otherwise it returns
        /// true for each listed event type, even when the work inside fails and is only logged, and
        /// false for any other type.
        /// </summary>
        bool IChain.HandleRequest(INCEventArgs args)
        {
            bool bResult = false;
            int i;

            if (Id != args.SessionId)
            {
                if (m_oLog.IsDebugEnabled == true)
                {
                    m_oLog.DebugFormat("[{0}] is SessionId in Session, but [{1}] is SessionId in arrived event.", Id, args.SessionId);
                }
                return false;
            }

            // Set before the switch; only the default branch turns it back to false.
            bResult = true;

            switch (args.EventType)
            {
                case NCEventType.EVENT_TYPE_ACTION_ADDED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        // The collection is created on demand so an event can arrive before the
                        // caller has assigned Actions.
                        if (actions_ == null)
                        {
                            actions_ = new Actions(this);
                        }

                        // The server action is fetched by the event's single ActionId and wrapped
                        // with the local collection as its parent.
                        actions_.AddLocal(new Action(serverSession_.GetAction(ClientContext.GetCurrent().InstanceId, args.ActionId), actions_));
                        break;
                    }
                case NCEventType.EVENT_TYPE_ACTION_UPDATED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for actions [{1}] arrived on session [{2}].", args.EventType, args.ActionIds, args.SessionId);
                        }

                        if (actions_ == null)
                        {
                            actions_ = new Actions(this);
                        }

                        // Each id in the array is fetched from the server and added in array
                        // order.
                        int[] actionIds = args.ActionIds;

                        for (i = 0; i < actionIds.Length; i++)
                        {
                            actions_.AddLocal(new Action(serverSession_.GetAction(ClientContext.GetCurrent().InstanceId, actionIds[i]), actions_));
                        }
                        break;
                    }
                case NCEventType.EVENT_TYPE_UPDATED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        try
                        {
                            // A failed lookup or parse is caught and logged, and the event still
                            // counts as handled.
                            actions_.Get(args.ActionId, false).ParseCtrlInfo();
                        }
                        catch (Exception ex)
                        {
                            if (m_oLog.IsErrorEnabled == true)
                                m_oLog.ErrorFormat("Failed to ParseCtrlInfo of action {0} in EVENT_TYPE_UPDATED, {1}.",
                                    args.ActionId, ex.Message);
                        }
                        break;
                    }
                case NCEventType.EVENT_TYPE_ACTION_REMOVED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        try
                        {
                            // The action is detached from its parent before it is removed; Get is
                            // called again to obtain the same action for Remove.
                            actions_.Get(args.ActionId, false).Parent = null;

                            if (actions_.Remove(actions_.Get(args.ActionId, false)) == false)
                            {
                                if (m_oLog.IsErrorEnabled == true)
                                    m_oLog.ErrorFormat("Failed to Remove action {0} in EVENT_TYPE_ACTION_REMOVED.", args.ActionId);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (m_oLog.IsErrorEnabled == true)
                                m_oLog.ErrorFormat("Failed to Remove action {0} in EVENT_TYPE_ACTION_REMOVED, {1}.",
                                    args.ActionId, ex.Message);
                        }

                        // Runs even when the removal failed or threw, so cached references of
                        // other actions are cleared of this id either way.
                        ResolveReferencedActions(args.ActionId);
                        break;
                    }
                case NCEventType.EVENT_TYPE_ITEMVALUE_ARRIVED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        if (actions_ == null)
                        {
                            actions_ = new Actions(this);
                        }

                        // Handled like an added action: the action is fetched again from the
                        // server and added locally.
                        actions_.AddLocal(new Action(serverSession_.GetAction(ClientContext.GetCurrent().InstanceId, args.ActionId), actions_));
                        break;
                    }
                // Treated the same as an action removal, including the reference cleanup
                // afterwards.
                case NCEventType.EVENT_TYPE_REMOVED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        try
                        {
                            actions_.Get(args.ActionId, false).Parent = null;

                            if (actions_.Remove(actions_.Get(args.ActionId, false)) == false)
                            {
                                if (m_oLog.IsErrorEnabled == true)
                                    m_oLog.ErrorFormat("Failed to Remove action {0} in EVENT_TYPE_REMOVED.", args.ActionId);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (m_oLog.IsErrorEnabled == true)
                                m_oLog.ErrorFormat("Failed to Remove action {0} in EVENT_TYPE_REMOVED, {1}.",
                                    args.ActionId, ex.Message);
                        }

                        ResolveReferencedActions(args.ActionId);
                        break;
                    }
                case NCEventType.EVENT_TYPE_MASTER_STATUS_CHANGED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        // With no action collection there is nothing to notify, but the event is
                        // still reported as handled.
                        if (actions_ != null)
                        {
                            actions_.Get(args.ActionId, false).NotifyChanged("MasterStatus");
                        }
                        break;
                    }
                case NCEventType.EVENT_TYPE_MASTER_VIEW_CHANGED:
                    {
                        if (m_oLog.IsInfoEnabled == true)
                        {
                            m_oLog.InfoFormat("EventType [{0}] for action [{1}] arrived on session [{2}].", args.EventType, args.ActionId, args.SessionId);
                        }

                        if (actions_ != null)
                        {
                            // Listeners of the action are told that its "MasterView" property
                            // changed.
                            actions_.Get(args.ActionId, false).NotifyChanged("MasterView");
                        }
                        break;
                    }
                default:
                    {
                        // Unknown event types are reported as not handled.
                        bResult = false;
                        break;
                    }
            }

            return bResult;
        }

        /// <summary>
        /// Compare Session object by create date
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Session other)
        {
            // Sessions with the same create date are ordered by id: ids 4 and 9 give 4 - 9 = -5,
            // so the session with the smaller id sorts first.
            if (CreateDate == other.CreateDate)
            {
                return Id - other.Id;
            }

            // An earlier create date sorts first; a later one gives 1 below.
            if ((CreateDate < other.CreateDate) == true)
            {
                return -1;
            }

            return 1;
        }
    }
}
