using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;
using log4net;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Parent element for all unbound actions within the Client
    /// Extends NoahSortedObjectCollection&lt;UnboundAction&gt; to provide a stable ID sorted
    /// collection of UnboundActions
    /// Provides an indexer to access the collection and methods to add, remove or change
    /// UnboundActions.
    /// </summary>
    public sealed class UnboundActions : NoahSortedObjectCollection<UnboundAction>
    {
        private readonly string m_headStr = "ENTER ";
        private readonly string m_endStr = "EXIT ";
        private static readonly ILog s_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Constructor & Destructor
        
        /// <summary>
        /// Lets GUI create its own clone.
        /// </summary>
        public UnboundActions()
        {
        }

        /// <summary>
        /// This is the reason this class arrived.
        /// Lets GUI create its own clone.
        /// </summary>
        /// <param name="clone">Clone object to copy its content</param>
        internal UnboundActions(UnboundActions clone) : base()
        {
            // The lists are copied, so adding to or removing from the clone leaves the original's
            // lists unchanged. The UnboundAction objects themselves are shared.
            if (clone.items != null) this.items = new List<UnboundAction>(clone.items);
            if (clone.filteredItems != null) this.filteredItems = new List<UnboundAction>(clone.filteredItems);
        }

        #endregion Constructor & Destructor

        #region Indexer

        /// <summary>
        /// Get an UnboundAction from a Noah Module by using an
        /// indexer.
        /// </summary>
        /// <param name="index">Index to specify which UnboundAction to obtain</param>
        /// <returns>UnboundAction object at specified index</returns>
        public new UnboundAction this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion Indexer

        #region Public Methods

        /// <summary>
        /// Breaking any of these rules throws InvalidOperationException, not an ArgumentException.
        /// </summary>
        private static void ValidateUnboundAction(UnboundAction action)
        {
            if (string.IsNullOrEmpty(action.Description))
            {
                throw new InvalidOperationException("Description of the unbound action cannot be null or empty.");
            }
            // Description must be 1 to 64 characters. A null or empty description is already
            // rejected above.
            if (action.Description.Length < 1 || action.Description.Length > 64)
            {
                throw new InvalidOperationException("Description of the unbound action must be between 1 and 64 characters.");
            }
            if (action.DataType == null)
            {
                throw new InvalidOperationException("Data type of the unbound action cannot be null.");
            }
        }

        /// <summary>
        /// Add a new unbound action to the Noah Module and creates an
        /// UnboundAction object in the collection.
        /// </summary>
        public void Add(UnboundAction item)
        {
            try
            {
                if (s_log.IsDebugEnabled) s_log.Debug(m_headStr + "Create");
                int addedUnboundActionId;
                if (item == null)
                {
                    s_log.Error("item is null");
                    throw new ArgumentNullException("item", "Item to add cannot be null as input.");
                }
                // Validation runs before any server call, so an invalid item never reaches the
                // server.
                ValidateUnboundAction(item);
                ModuleContext context = ModuleContextProvider.GetContext();
                INoahClient noah = context.GetNoahClient();
                if (noah == null)
                {
                    s_log.Error("Noah==null");
                    throw new InvalidOperationException("Noah client object is null.");
                }
                // Adding requires a logged-in user for this module instance.
                if (noah.CurrentUser(context.InstanceId) == null)
                {
                    s_log.Error("noah.CurrentUser==null");
                    throw new InvalidOperationException("noah.CurrentUser==null");
                }
                noah.AddUnBoundAction(context.InstanceId, item.Description, item.DeviceType, item.DataType.Format,
                    item.DataType.FormatExt, context.ModuleId, item.DataType.Code, item.GetPublicData(),
                    item.GetPrivateData(), item.ReferencedActions, item.Hidden, item.ActionGroup, out addedUnboundActionId);
                if (s_log.IsInfoEnabled) s_log.InfoFormat("addedUnboundActionId={0}", addedUnboundActionId);
                // Re-reads the server's list and wraps the server's own object, so the collection
                // never holds the caller's item. The ID returned by the server picks the entry,
                // and FindLast takes the latest one if several match.
                IUnBoundAction noahBoundAction = noah.GetUnBoundActions(context.InstanceId).FindLast(noahObject => addedUnboundActionId == noahObject.ID(ModuleContextProvider.GetContext().InstanceId));
                int obtainedUnboundActionId = noahBoundAction.ID(context.InstanceId);
                if (addedUnboundActionId == obtainedUnboundActionId)
                {
                    UnboundAction unboundAction = new UnboundAction(noahBoundAction, this);
                    // Under the same sync root as the other changes of this list.
                    lock (context.GetSyncRoot())
                    {
                        base.Add(unboundAction);
                    }
                }
                else
                {
                    s_log.ErrorFormat("addedUnboundActionId={0}!=obtainedUnboundActionId={1}", addedUnboundActionId, obtainedUnboundActionId);
                    throw new InvalidOperationException("Failed to create unbound action, action ID is not the same as expected");
                }
            }
            catch (Exception ex)
            {
                s_log.Error(ex);
                // "throw;" keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                if (s_log.IsDebugEnabled) s_log.Debug(m_endStr + "Create");
            }
        }

        /// <summary>
        /// Add the added action by the new client to server action add notification.
        /// also calling client should add this action to server. while adding this action
        /// to another module collection, other module collection would be raised with
        /// similar event by server.
        /// </summary>
        internal void ForceAdd(UnboundAction a)
        {
            try{
                if (s_log.IsDebugEnabled) s_log.Debug(m_headStr + "Create");
                lock (ModuleContextProvider.GetContext().GetSyncRoot())
                {
                    if (s_log.IsDebugEnabled) s_log.DebugFormat("ForceAdd added unboundAction with ID={0}", a.Id);
                    // Local add only, with no validation and no server call. The server has
                    // already created the action and this mirrors its add notice.
                    base.Add(a);
                }
            }catch(Exception ex) {
                 s_log.Fatal(ex);
                 throw;
            } finally {
                if (s_log.IsDebugEnabled) s_log.Debug(m_endStr + "Create");
            }
        }
        #endregion Public Methods

        #region Remove
        private UnboundActions ReferencedUnboundActionsByAction(UnboundAction a)
        {
            // A temporary collection filled through ForceAdd, so building it never calls the
            // server.
            UnboundActions unboundActions = new UnboundActions();
            List<UnboundAction> bunch = CollectReferencingUnboundActions(a, false);
            foreach (var v in bunch) unboundActions.ForceAdd(v);
            return unboundActions;
        }

        /// <summary>
        /// Returns the actions in this collection whose ReferencedActions contain a.Id. The action
        /// a itself is skipped, so a self-reference never blocks removal. An action that lists the
        /// ID twice appears twice. With isBreakAtFirst the scan stops at the first match, which is
        /// enough for the removal checks.
        /// </summary>
        private List<UnboundAction> CollectReferencingUnboundActions(UnboundAction a, bool isBreakAtFirst)
        {
            List<UnboundAction> retList = new List<UnboundAction>();
            int i = 0, n = this.Count;
            for (; i < n; i++)
            {
                UnboundAction action = this.items[i];
                  if (action.ReferencedActions != null && action.ReferencedActions.Length != 0 && a.Id != action.Id)
                  {
                     int[] refeActions = action.ReferencedActions;
                     foreach (int refeAction in refeActions) if (a.Id == refeAction)
                     {
                                retList.Add(action);
                                if (isBreakAtFirst) return retList;
                     }
                  }
            }
            return retList;
        }

        /// <summary>
        /// Removes an Unbound Action from the Noah Module for specific index of list.
        /// </summary>
        /// <param name="index">Specifies the index of the Unbound Action to delete</param>
        public void RemoveAt(int index)
        {
            try
            {
                if (s_log.IsDebugEnabled) s_log.Debug(m_headStr + "RemoveAt");

                // The lock is held across every base[index] access and the removal. Adds and
                // removals done under the same sync root cannot shift the index in between.
                lock (ModuleContextProvider.GetContext().GetSyncRoot())
                {
                   int currentModuleId = ModuleContextProvider.GetContext().ModuleId;
                   int moduleId = base[index].ModuleId;
                   // Ownership is checked first, so a foreign action is rejected even when nothing
                   // references it.
                   if (!base[index].IsCreatedByCurrentModule())
                   {
                      throw new InvalidOperationException(string.Format("Module {0} cannot remove an unbound action created by module {1}.", currentModuleId, moduleId));
                   }

                   // Only references held by actions in this collection are checked.
                   List<UnboundAction> bunch = CollectReferencingUnboundActions(base[index], true);
                   if (bunch.Count > 0)
                   {
                      throw new InvalidOperationException("The unbound action is referenced by another unbound action and cannot be removed.");
                   }

                   // The ID is captured before the removal because base[index] then refers to a
                   // different item or is out of range.
                   int actionId = base[index].Id;
                   // The server delete runs before the local RemoveAt. If the server call throws,
                   // the item stays in the list and both sides still agree.
                   base[index].NoahObject.Remove(ModuleContextProvider.GetContext().InstanceId);

                   base.RemoveAt(index);

                   if (s_log.IsInfoEnabled)
                   {
                      s_log.InfoFormat("RemoveAt unboundaction with ID={0}", actionId);
                   }
                }
            }
            catch (Exception ex)
            {
                s_log.Fatal(ex);
                throw;
            }
            finally
            {
                if (s_log.IsDebugEnabled)
                {
                    s_log.Debug(m_endStr + "RemoveAt");
                }
            }
        }

        /// <summary>
        /// Removes an Unbound Action from the Noah Module for specified action id.
        /// </summary>
        /// <param name="actionId">Specifies the ID of the Unbound Action to delete</param>
        public void Remove(int actionId)
        {
            try
            {
                if (s_log.IsDebugEnabled)
                {
                    s_log.Debug(m_headStr + "Remove");
                }
                lock (ModuleContextProvider.GetContext().GetSyncRoot())
                {
                    UnboundAction a = Get(actionId, false);
                    if (a == null)
                    {
                        throw new ArgumentException(string.Format("No unbound action {0} in this collection.", actionId), "actionId");
                    }
                    int currentModuleId = ModuleContextProvider.GetContext().ModuleId;
                    int moduleId = a.ModuleId;
                    if (!a.IsCreatedByCurrentModule())
                    {
                      throw new InvalidOperationException(string.Format("Module {0} cannot remove an unbound action created by module {1}.", currentModuleId, moduleId));
                    }

                    List<UnboundAction> bunch = CollectReferencingUnboundActions(a, true);
                    if (bunch.Count > 0)
                    {
                      throw new InvalidOperationException("The unbound action is referenced by another unbound action and cannot be removed.");
                    }

                    // The ID is kept for the log line after the removal.
                    int removedId = a.Id;
                    a.NoahObject.Remove(ModuleContextProvider.GetContext().InstanceId);

                    base.Remove(a.Id);

                    if (s_log.IsInfoEnabled)
                    {
                        s_log.InfoFormat("Remove unboundaction with ID={0}", removedId);
                    }
                }
            }
            catch (Exception ex)
            {
                s_log.Fatal(ex);
                throw;
            }
            finally
            {
                if (s_log.IsDebugEnabled)
                {
                    s_log.Debug(m_endStr + "Remove");
                }
            }
        }

        /// <summary>
        /// Removes server action delete notification.
        /// Also, calling client should remove this action to server. while removing this action
        /// to another module collection, other module collection would be raised with
        /// similar event by server.
        /// </summary>
        /// <param name="a">Action to remove</param>
        internal bool ForceRemoval(UnboundAction a)
        {
            bool bSucceed = false;
            try
            {
                if (s_log.IsDebugEnabled)
                {
                    s_log.Debug(m_headStr + "ForceRemovel");
                }
                lock (ModuleContextProvider.GetContext().GetSyncRoot())
                {
                    // Calls the base Remove overload that takes an UnboundAction. It touches only
                    // this local collection, with no ownership or reference checks and no server
                    // call, because the server already deleted the action and is only notifying.
                    bSucceed = Remove(a);
                    if (s_log.IsInfoEnabled)
                    {
                        s_log.InfoFormat("ForceRemove {0} done.", bSucceed);
                    }
                }
            }
            catch (Exception ex)
            {
                s_log.Fatal(ex);
                throw;
            }
            finally
            {
                if (s_log.IsDebugEnabled)
                {
                    s_log.Debug(m_endStr + "ForceRemovel");
                }
            }
            return bSucceed;
        }
        #endregion Remove
    }
}
