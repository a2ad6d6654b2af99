/*
 * Keeps a client-side collection of unbound actions in step with events from the core client.
 * AddUnBoundAction builds the collection from the core's list for the current instance. It must
 * run before HandleRequest, because every handled event dereferences that collection.
 * HandleRequest routes each event by type: create and add fetch the action from the core and force
 * it in, update refreshes it, and activate and deactivate set its state. Remove and delete detach
 * and drop the action, then DeleteUnBoundAction strips its id from the references held by the
 * remaining actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;

using log4net;

namespace Privevex.Noah.Modules.EntryPoints
{
    /// <summary>
    /// Base implementation of <see cref="IChain"/> interface.
    /// </summary>
    internal class ModuleAPIImpl : IChain
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until AddUnBoundAction runs. Each call to that method replaces it with a fresh
        /// collection, and every UnboundAction built in this class is given this collection as its
        /// owner.
        /// </summary>
        private UnboundActions m_UAList = null;

        /// <summary>
        /// Gets UnboundActions associated to all moduleIds.
        /// </summary>
        public UnboundActions UnBoundActionMap
        {
            get
            {
                // Returns null if AddUnBoundAction has not run yet.
                return this.m_UAList;
            }
        }

        /// <summary>
        /// Removes references to an UnboundAction from all UnboundActions.
        /// </summary>
        /// <param name="actionId">Id of the UnboundAction whose references are removed.</param>
        public void DeleteUnBoundAction(int actionId)
        {
            int limit;
            // With no collection the limit is zero, so the method does nothing.
            if (this.m_UAList == null)
            {
                limit = 0;
            }
            else
            {
                limit = this.m_UAList.Count;
            }

            for (int i = 0; i < limit; i++)
            {
                int[] act = this.m_UAList[i].ReferencedActions;
                int length;
                // An action whose ReferencedActions is null or empty has nothing to strip and is
                // skipped.
                if (act == null)
                {
                    length = 0;
                }
                else
                {
                    length = act.Length;
                }

                if (length == 0)
                {
                    continue;
                }

                bool found = false;
                List<int> actions = null;
                // Copies every id except actionId into a new list, so all occurrences are dropped,
                // duplicates included. For example, [3, 7, 3, 9] with actionId 3 sets found and
                // leaves [7, 9].
                for (int j = 0;j < length; j++)
                {
                    if (actionId == act[j])
                    {
                        found = true;
                        continue;
                    }

                    if (actions == null)
                    {
                        actions = new List<int>();
                    }

                    actions.Add(act[j]);
                }

                if (!found)
                {
                    // ActionId not referenced by this UnboundAction.
                    continue;
                }

                // The filtered ids are stored in CachedReferencedActions. A list that held only
                // actionId, such as [5] with actionId 5, yields null rather than an empty array.
                if ((actions == null) || (actions.Count == 0))
                {
                    // No other referenced action left.
                    this.m_UAList[i].CachedReferencedActions = null;
                }
                else
                {
                    // Save removed new array for UnboundAction.
                    this.m_UAList[i].CachedReferencedActions = actions.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds UnboundActions.
        /// </summary>
        public void AddUnBoundAction()
        {
            // Any earlier collection is discarded, so calling this again rebuilds it from the core
            // instead of merging into it.
            this.m_UAList = new UnboundActions();

            IList<IUnBoundAction> actions = CoreClientContext.Instance.ClientCore.GetUnBoundActions(CoreClientContext.Instance.InstanceId);
            foreach(IUnBoundAction ub in actions)
            {
                // Actions the core reports as removed for this instance are left out of the
                // collection.
                if (ub.IsRemoved(CoreClientContext.Instance.InstanceId))
                {
                    continue;
                }

                this.m_UAList.ForceAdd(new UnboundAction(ub, this.m_UAList));
            }
        }

        /// <summary>
        /// Handles Inoah Core event updates.
        /// </summary>
        /// <param name="args">Event information from Inoah core.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed code.")]
        bool IChain.HandleRequest(INCEventArgs args)
        {
            // Stays true for every event type handled below. Only unhandled types reach the
            // default branch and return false, so the return value tells whether this handler took
            // the event.
            bool bRet = true;

            switch (args.EventType)
            {
                // An IUnboundAction is requested creation in a client.
                case NCEventType.UnboundActionCreateRequest:
                    if (logger.IsInfoEnabled)
                    {
                        // The format places SessionId before ActionId, so the message reads as the
                        // event type, then [session]:[action].
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    // Fetches the action from the core by ActionId and force-adds it. This case
                    // has no try/catch, so a failed fetch or add propagates out of HandleRequest.
                    this.m_UAList.ForceAdd(new UnboundAction(CoreClientContext.Instance.ClientCore.GetUnBoundAction(CoreClientContext.Instance.InstanceId, args.ActionId), this.m_UAList));
                    break;

                // Refreshes an existing UnboundAction.
                case NCEventType.UnboundActionUpdateRequest:
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    // Failures from the lookup or from Refresh are logged with their message and
                    // swallowed, and the method still returns true.
                    try
                    {
                        this.m_UAList.Get(args.ActionId, false).Refresh();
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorFormat("Request [{0}] failed: {1}", args.ActionId, ex.Message);
                    }

                    break;

                // Removes UnboundAction.
                case NCEventType.UnboundActionRemoveRequest:
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    try
                    {
                        // Free unbound action.
                        this.m_UAList.Get(args.ActionId, false).Parent = null;
                        // The action is looked up a second time for Remove. A false result is
                        // logged, not thrown.
                        if (!this.m_UAList.Remove(this.m_UAList.Get(args.ActionId, false)))
                        {
                            logger.ErrorFormat("Remove of UnboundAction [{0}] failed.", args.ActionId);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorFormat("Request [{0}] failed: {1}", args.ActionId, ex.Message);
                    }

                    // Runs even when the lookup or removal failed, so references to this id are
                    // stripped from every remaining action regardless.
                    this.DeleteUnBoundAction(args.ActionId);
                    break;

                // An IUnboundAction is added in a client.
                case NCEventType.UnboundActionAddRequest:
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    // Handled exactly like the create request: the action is fetched from the core
                    // and force-added, with no exception handling.
                    this.m_UAList.ForceAdd(new UnboundAction(CoreClientContext.Instance.ClientCore.GetUnBoundAction(CoreClientContext.Instance.InstanceId, args.ActionId), this.m_UAList));
                    break;

                // Deletes UnboundAction.
                case NCEventType.UnboundActionDeleteRequest:
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    try
                    {
                        // Free unbound action.
                        this.m_UAList.Get(args.ActionId, false).Parent = null;
                        // Same steps as the remove request; only the error text differs.
                        if (!this.m_UAList.Remove(this.m_UAList.Get(args.ActionId, false)))
                        {
                            logger.ErrorFormat("Delete of UnboundAction [{0}] failed.", args.ActionId);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorFormat("Request [{0}] failed: {1}", args.ActionId, ex.Message);
                    }

                    this.DeleteUnBoundAction(args.ActionId);
                    break;

                // Marks UnboundAction as active.
                case NCEventType.UnboundActionActivateRequest:
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    // Neither activation case catches exceptions, so a lookup or SetState failure
                    // propagates to the caller.
                    this.m_UAList.Get(args.ActionId, false).SetState("ACTIVE");
                    break;

                // Marks UnboundAction as inactive.
                case NCEventType.UnboundActionDeactivateRequest:
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0} for [{2}]:[{1}] action.", args.EventType, args.ActionId, args.SessionId);
                    }

                    // Sets the state string INACTIVE, the counterpart of the ACTIVE string used in
                    // the activate case.
                    this.m_UAList.Get(args.ActionId, false).SetState("INACTIVE");
                    break;

                default:
                    bRet = false;
                    break;
            }

            return bRet;
        }
    }
}
