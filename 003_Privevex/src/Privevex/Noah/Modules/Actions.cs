/*
 * Keeps a session's list of actions in step with the server through the Noah client. Adding goes
 * to the server first with AddAction or AddActions. The returned ids are used to look up the
 * server's session and action objects. When the server reports a new session, a local Session is
 * created and attached. Each wrapped Action is then placed with AddLocal in the chosen collection.
 * Removal checks CanRemove, then checks that no action in the patient's sessions references the
 * target, deletes on the server, and finally removes locally. Each add and remove method runs
 * under the lock from the current ModuleContext's GetSyncRoot.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using log4net;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
	public sealed partial class Actions : NoahSortedObjectCollectionWithChain<Action, Session>
	{
		/// <summary>
		/// Both constructors set these to fixed strings, and they serve only as prefixes for the
		/// enter and exit debug messages.
		/// </summary>
		readonly String moduleName;
		readonly String remotingHostName;

        /// <summary>
        /// Logger for this class
        /// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Parameterless constructor; it sets the two log-prefix names.
		/// </summary>
		internal Actions()
		{
            moduleName = "Actions";
            remotingHostName = "Session.Actions";

            if (Log.IsDebugEnabled)
            {
                try
                {
                    Log.Debug(moduleName + ": enter - Actions()");

                    items = new List<Action>();
                }
                finally
                {
                    Log.Debug(remotingHostName + ": exit - Actions()");
                }
            }
		}

		/// <summary>
		/// Copy constructor. It copies items and filteredItems into new lists, so later adds or
		/// removes on either collection leave the other's list alone. The Action objects themselves
		/// are shared, and Parent points to the same session. A null list in the source leaves that
		/// list unassigned in the copy.
		/// </summary>
		internal Actions(Actions clone)
		{
            moduleName = "Actions";
            remotingHostName = "Session.Actions";

			try
			{
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - Actions( Actions clone )");
                }

                if (clone.items != null)
                {
                    items = new List<Action>(clone.items);
                }

                if (clone.filteredItems != null)
                {
                    filteredItems = new List<Action>(clone.filteredItems);
                }

                Parent = clone.Parent;
            }
			finally
			{
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - Actions( Actions clone )");
                }
            }
		}

        /// <summary>
        /// Rules checked before any server call. Description must be non-null, non-empty and at
        /// most 64 characters: 64 passes and 65 throws. DataType must be set because Add reads
        /// Format, FormatExt and Code from it.
        /// </summary>
        private static void ValidateAction(Action action)
        {
			if (String.IsNullOrEmpty(action.Description))
			{
                throw new System.InvalidOperationException("Description is undefined");
			}

			if (action.Description.Length > 64)
			{
                throw new System.InvalidOperationException("Description is too long");
			}

			if (action.DataType == null)
			{
                throw new System.InvalidOperationException("DataType is null");
			}
        }

        /// <summary>
        /// Sends one action to the server, mirrors the result locally and returns the id the server
        /// assigned. On any failure the exception is logged and rethrown, and nothing is added
        /// locally.
        /// </summary>
        public int Add(Action item)
		{
            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - Add");
                }

                // The context is fetched on every call. The lock spans the server call and the
                // local update, so another add or remove on the same sync root cannot interleave
                // between them.
                ModuleContext context = ModuleContextProvider.GetCurrent();
                lock (context.GetSyncRoot())
                {
                    // The null check comes before ValidateAction, which would otherwise
                    // dereference the item.
                    if (item == null)
                    {
                        Log.Error("Action is null");
                        throw new System.ArgumentNullException("item", "Action is null");
                    }

                    ValidateAction(item);

                    // The client and a logged-in user must both exist before AddAction. Either
                    // failure throws InvalidOperationException, and nothing is sent.
                    var client = (INoahClient)context.GetClient();
                    if (client == null)
                    {
                        Log.Error("Noah client is not available");
                        throw new System.InvalidOperationException("Noah client is not available");
                    }

                    if (((IClientCore)client).CurrentUser(context.InstanceId) == null)
                    {
                        Log.Error("No user is logged in");
                        throw new System.InvalidOperationException("No user is logged in");
                    }

                    // isToday becomes true only when the server created a new session on the same
                    // day as the server's current time.
                    bool isToday = false;
                    int instanceId = context.InstanceId;
                    int addedActionId;
                    int addedSessionId;

                    //Add our new data
                    var sessionCreated = ((IClientCore)client).AddAction(instanceId, item.Description, item.DeviceType, item.DataType.Format, item.DataType.FormatExt,
                        context.ModuleId, item.DataType.Code, (byte[])item.GetPublicData(), (byte[])item.GetPrivateData(),
                        item.ReferencedActions, item.Hidden, item.ActionGroup, out addedActionId, out addedSessionId);

                    if (Log.IsInfoEnabled)
                    {
                        Log.InfoFormat("AddAction result: ActionId={0}, SessionId={1}", addedActionId, addedSessionId);
                    }

                    // The session is found among the current patient's sessions by the id the
                    // server returned. If several match, FindLast picks the last one.
                    var session = ((IPatient)((IClientCore)client).CurrentPatient(instanceId)).SessionsIF(instanceId).FindLast(sessionToFind => sessionToFind.ID(instanceId) == addedSessionId);

                    // targetActions starts as this collection. It is redirected when this
                    // collection belongs to a stored session (Parent.Id not 0), the server put the
                    // action in a different session, and that session is already loaded in the
                    // sibling Sessions collection. Example: this is session 5's collection and the
                    // server used session 7, which is loaded, so session 7's Actions becomes the
                    // target.
                    Actions targetActions = this;
                    if (this.Parent.Id != 0 && this.Parent.Id != session.ID(instanceId)
                        && ((NoahObjectCollection<Session>)this.Parent.Parent).Get(session.ID(instanceId), false) != null)
                    {
                        targetActions = ((NoahObjectCollection<Session>)this.Parent.Parent).Get(session.ID(instanceId), false).Actions;
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("Target session Id: {0}", targetActions.Parent.Id);
                    }

                    // a new session was created on the server, so add it locally too
                    if (sessionCreated)
                    {
                        // The creation date is compared with the server's time, not the local
                        // clock. A new session from the same day also becomes the patient's
                        // CurrentSession below.
                        if (DateHelper.IsSameDay(session.CreateDate(instanceId), ((IClientCore)client).NoahServerTime(instanceId)))
                        {
                            isToday = true;

                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("New session of today was created on the server");
                            }
                        }
                        else if (Log.IsDebugEnabled)
                        {
                            Log.Debug("New session was created on the server");
                        }

                        // The server session is wrapped in a local Session, added to the Sessions
                        // collection and given a fresh Actions collection. That collection
                        // replaces whatever target was chosen above.
                        var newSession = new Session(session, (Sessions)this.Parent.Parent);
                        ((NoahObjectCollection<Session>)this.Parent.Parent).Add(newSession);
                        targetActions = new Actions(newSession);
                        newSession.Actions = targetActions;

                        if (isToday)
                        {
                            ((NoahObjectCollectionWithChain<Session, Patient>)this.Parent.Parent).Parent.CurrentSession = newSession;
                        }
                    }

                    // The server session's action list must exist before the new action is looked
                    // up in it.
                    if (session.ActionsIF(instanceId) == null)
                    {
                        Log.Error("Session has no actions");
                        throw new System.InvalidOperationException("Session has no actions");
                    }

                    // The action is looked up by the returned id, and its id is compared again. A
                    // mismatch is logged with both ids and ends the call with
                    // InvalidOperationException.
                    var addedAction = session.ActionsIF(instanceId).FindLast(actionToFind => addedActionId == actionToFind.ID(instanceId));
                    var serverActionId = addedAction.ID(instanceId);
                    if (addedActionId != serverActionId)
                    {
                        Log.ErrorFormat("AddedActionId: {0}, ServerActionId: {1}", addedActionId, serverActionId);
                        throw new System.InvalidOperationException("Actions count is same with server's session actions count before action adding");
                    }

                    // The server action is wrapped in a local Action bound to the target
                    // collection. AddLocal takes the same lock again, and a C# lock is reentrant
                    // on the same thread, so this does not block.
                    var newAction = new Action(addedAction, targetActions);
                    targetActions.AddLocal(newAction);

                    // The returned value is the server's id for the new action.
                    return addedActionId;
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged at Fatal level and rethrown with a bare throw, which
                // keeps the original stack trace.
                Log.Fatal(ex);
                throw;
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - Add");
                }
                // Pops the top entry of the log4net NDC stack on every exit, whether the call
                // succeeded or failed.
                ThreadContext.Stacks["NDC"].Pop();
            }
        }

		/// <summary>
		/// Adds to the local collection only, with no server call. It is used once the server
		/// already holds the action. It takes the lock itself, so it can also be called outside
		/// Add.
		/// </summary>
		internal void AddLocal(Action action)
		{
			try
			{
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - Add( Action a )");
                }

                lock (ModuleContextProvider.GetCurrent().GetSyncRoot())
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("Add ActionId: {0}", action.Id);
                    }

                    base.Add(action);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex);
                throw;
            }
			finally
			{
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - Add( Action a )");
                }
            }
		}
		

        /// <summary>
        /// Batch form of Add, using a single AddActions call. Every item is validated before
        /// anything is sent, so one bad item rejects the whole batch. Unlike the single Add, it
        /// returns no ids.
        /// </summary>
        public void Add(Action[] items)
        {
            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - Add( Action[] items )");
                }

                ModuleContext context = ModuleContextProvider.GetCurrent();
                lock (context.GetSyncRoot())
                {
                    if (items == null)
                    {
                        Log.Error("Actions are null");
                        throw new ArgumentNullException("items", "Actions are null");
                    }

                    foreach (var action in items)
                    {
                        ValidateAction(action);
                    }

                    var noahClient = (INoahClient)context.GetClient();
                    if (noahClient == null)
                    {
                        Log.Error("Noah client is not available");
                        throw new InvalidOperationException("Noah client is not available");
                    }

                    if (((IClientCore)noahClient).CurrentUser(context.InstanceId) == null)
                    {
                        Log.Error("No user is logged in");
                        throw new InvalidOperationException("No user is logged in");
                    }

                    // These parallel arrays are filled by CollectActionData, so index i of each
                    // array describes items[i].
                    bool isToday = false;

                    string[] descriptions = null;
                    short[] deviceTypes = null;
                    short[] formats = null;
                    short[] formatsExt = null;
                    int[] moduleIds = null;
                    short[] dataCodes = null;
                    byte[][] publicDatas = null;
                    byte[][] privateDatas = null;
                    int[][] referencedActions = null;
                    bool[] hiddenFlags = null;
                    System.DateTime[] actionGroups = null;
                    int[] addedActionIds = null;

                    CollectActionData(items, ref descriptions, ref deviceTypes, ref formats, ref formatsExt, ref moduleIds, ref dataCodes, ref publicDatas, ref privateDatas, ref referencedActions, ref hiddenFlags, ref actionGroups, ref addedActionIds);

                    // Every module id is overwritten with the context's ModuleId. Example: items
                    // carrying ModuleId 3 and 9 under context module 12 are both sent as 12.
                    for (int i = 0; i < moduleIds.Length; i++)
                    {
                        moduleIds[i] = context.ModuleId;
                    }

                    // addedSessionId starts at 0 and addedActionIds starts as null. AddActions
                    // fills both through its ref parameters.
                    int addedSessionId = 0;
                    var sessionCreated = ((IClientCore)noahClient).AddActions(context.InstanceId, descriptions, deviceTypes, formats, formatsExt, moduleIds, dataCodes, publicDatas, privateDatas, referencedActions, hiddenFlags, actionGroups, ref addedActionIds, ref addedSessionId);

                    if (Log.IsInfoEnabled)
                    {
                        Log.InfoFormat("AddActions result: ActionIds={0}, SessionId={1}", addedActionIds, addedSessionId);
                    }

                    // As in the single Add, the session is found among the current patient's
                    // sessions by the returned session id, and the target collection is chosen the
                    // same way.
                    var lastSession = ((IPatient)((IClientCore)noahClient).CurrentPatient(context.InstanceId)).SessionsIF(context.InstanceId).FindLast(sessionToFind => sessionToFind.ID(context.InstanceId) == addedSessionId);

                    Actions actions = this;
                    if (this.Parent.Id != 0 && this.Parent.Id != lastSession.ID(context.InstanceId)
                        && ((NoahObjectCollection<Session>)this.Parent.Parent).Get(lastSession.ID(context.InstanceId), false) != null)
                    {
                        actions = ((NoahObjectCollection<Session>)this.Parent.Parent).Get(lastSession.ID(context.InstanceId), false).Actions;
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("Target session Id: {0}", actions.Parent.Id);
                    }

                    // a new session was created on the server, so add it locally too
                    if (sessionCreated)
                    {
                        if (DateHelper.IsSameDay(lastSession.CreateDate(context.InstanceId), ((IClientCore)noahClient).NoahServerTime(context.InstanceId)))
                        {
                            isToday = true;

                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("New session of today was created on the server");
                            }
                        }
                        else if (Log.IsDebugEnabled)
                        {
                            Log.Debug("New session was created on the server");
                        }

                        var session = new Session(lastSession, (Sessions)this.Parent.Parent);
                        ((NoahObjectCollection<Session>)this.Parent.Parent).Add(session);
                        actions = new Actions(session);
                        session.Actions = actions;

                        if (isToday)
                        {
                            ((NoahObjectCollectionWithChain<Session, Patient>)this.Parent.Parent).Parent.CurrentSession = session;
                        }
                    }

                    // The server session's action list must exist before the returned ids are
                    // resolved against it.
                    if (lastSession.ActionsIF(context.InstanceId) == null)
                    {
                        Log.Error("Session has no actions");
                        throw new InvalidOperationException("Session has no actions");
                    }

                    // Ids are handled in the order the server returned them. Each is resolved with
                    // Find (first match), unlike FindLast in the single Add. Each is then wrapped
                    // and added locally through AddLocal.
                    foreach (int addedActionId in addedActionIds)
                    {
                        var addedAction = lastSession.ActionsIF(context.InstanceId).Find(actionToFind => addedActionId == actionToFind.ID(context.InstanceId));
                        var serverActionId = addedAction.ID(context.InstanceId);
                        if (addedActionId != serverActionId)
                        {
                            Log.ErrorFormat("AddedActionId: {0}, ServerActionId: {1}", addedActionId, serverActionId);
                            throw new InvalidOperationException("Actions count is same with server's session actions count before action adding");
                        }

                        var action = new Action(addedAction, actions);
                        actions.AddLocal(action);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex);
                throw;
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - Add( Action[] items )");
                }
                ThreadContext.Stacks["NDC"].Pop();
            }
        }

        /// <summary>
        /// Allocates each array to actions.Length and fills slot i from actions[i]. addedActionIds
        /// is reset to null for the server to fill. An empty input yields zero-length arrays.
        /// </summary>
        private void CollectActionData(Action[] actions,
            ref string[] descriptions, ref short[] deviceTypes,
            ref short[] formats, ref short[] formatsExt, ref int[] moduleIds,
            ref short[] dataCodes, ref byte[][] publicDatas, ref byte[][] privateDatas,
            ref int[][] referencedActions, ref bool[] hiddenFlags, ref System.DateTime[] actionGroups,
            ref int[] addedActionIds)
        {
            // All arrays are replaced here, so whatever the caller passed in through ref is
            // discarded.
            descriptions = new string[actions.Length];
            deviceTypes = new short[actions.Length];
            formats = new short[actions.Length];
            formatsExt = new short[actions.Length];
            moduleIds = new int[actions.Length];
            dataCodes = new short[actions.Length];
            publicDatas = new byte[actions.Length][];
            privateDatas = new byte[actions.Length][];
            referencedActions = new int[actions.Length][];
            hiddenFlags = new bool[actions.Length];
            actionGroups = new System.DateTime[actions.Length];
            addedActionIds = null;

            int index = 0;
            foreach (var action in actions)
            {
                descriptions[index] = action.Description;
                deviceTypes[index] = action.DeviceType;
                formats[index] = action.DataType.Format;
                formatsExt[index] = action.DataType.FormatExt;
                moduleIds[index] = action.ModuleId;
                dataCodes[index] = action.DataType.Code;
                hiddenFlags[index] = action.Hidden;
                actionGroups[index] = action.ActionGroup;
                publicDatas[index] = (byte[])action.GetPublicData();
                privateDatas[index] = (byte[])action.GetPrivateData();

                // Referenced ids are copied into a new array, so later changes to the action's
                // array don't affect what is sent. A null ReferencedActions leaves that slot null.
                int position = 0;
                if (action.ReferencedActions != null)
                {
                    referencedActions[index] = new int[action.ReferencedActions.Length];
                    foreach (int referencedActionId in action.ReferencedActions)
                    {
                        referencedActions[index][position] = referencedActionId;
                        position++;
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Walks up from this collection's session to its Patient, then scans every action in every
        /// session of that patient. It collects the actions whose ReferencedActions contain
        /// target.Id. With firstOnly it returns as soon as one match is found. Example: target id
        /// 42 and action 50 referencing {10, 42} gives [50]. If the owner is not a Patient or it
        /// has no sessions, the list is empty.
        /// </summary>
        private List<Action> FindReferencingActions(Action target, bool firstOnly)
        {
            var result = new List<Action>();

            var patient = this.Parent.Parent.Parent as Patient;
            if (patient == null)
            {
                return result;
            }

            if (patient.Sessions == null)
            {
                return result;
            }

            if (patient.Sessions.Count == 0)
            {
                return result;
            }

            int countTotalSessions, index1;
            // Session and action counts are read once, before each loop starts.
            for (countTotalSessions = patient.Sessions.Count, index1 = 0; index1 < countTotalSessions; index1++)
            {
                var session = patient.Sessions[index1];

                if (session.Actions == null || session.Actions.Count == 0)
                {
                    continue;
                }

                int totalCountOfActionsInSession, index2;
                for (totalCountOfActionsInSession = session.Actions.Count, index2 = 0; index2 < totalCountOfActionsInSession; index2++)
                {
                    var action = session.Actions[index2];

                    // Actions with no references are skipped. So is the target itself, so an
                    // action referencing its own id never blocks its own removal.
                    if (action.ReferencedActions == null || action.ReferencedActions.Length == 0 || target.Id == action.Id)
                    {
                        continue;
                    }

                    foreach (int referencedActionID in action.ReferencedActions)
                    {
                        if (target.Id != referencedActionID)
                        {
                            continue;
                        }

                        result.Add(action);
                        if (firstOnly)
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method removes specified action from database, and then removes this action from action collection of session.
        /// </summary>
        /// <param name="index">The index of the action which should be removed.</param>
        public void RemoveAt(int index)
        {
            // The module ids are kept only for the error message when CanRemove refuses.
            int currentModuleId;
            int actionModuleId;
            int actionId;

            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - RemoveAt()");
                }

                ModuleContext context = ModuleContextProvider.GetCurrent();
                lock (context.GetSyncRoot())
                {
                    currentModuleId = context.ModuleId;
                    actionModuleId = this[index].ModuleId;

                    // Both CanRemove and the reference check run before the server delete. A
                    // failure in either leaves the server and the local list unchanged.
                    if (!this[index].CanRemove())
                    {
                        throw new InvalidOperationException(string.Format("Action cannot be removed. Module={0}, ActionModule={1}", currentModuleId, actionModuleId));
                    }

                    // Removal is refused while any action of the patient still references this
                    // one.
                    if (this.FindReferencingActions(this[index], true).Count > 0)
                    {
                        throw new InvalidOperationException("ReferencedAction exists");
                    }

                    actionId = this[index].Id;

                    // The server delete happens first and the local removal second. If the server
                    // call throws, the local list keeps the action.
                    this[index].GetClientAction().Remove(context.InstanceId);

                    // delete action from session
                    base.RemoveAt(index);

                    if (Log.IsInfoEnabled)
                    {
                        Log.InfoFormat("Server data deleted: ActionId={0}", actionId);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Fatal(e);
                throw;
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - RemoveAt()");
                }
            }
		}
		
		/// <summary>
		/// Removes by action id rather than position. Get(actionId, false) looks the action up, and
		/// an unknown id throws ArgumentException. After that the same checks and order as RemoveAt
		/// apply.
		/// </summary>
		public void Remove(int actionId)
		{
            Action actionObject;
            int currentModuleId;
            int moduleId;
            int removedActionId;

            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - Remove( int actionId )");
                }

                ModuleContext context = ModuleContextProvider.GetCurrent();
                lock (context.GetSyncRoot())
                {
                    // A null result means the id is not in this collection, and the call fails
                    // before any server work.
                    actionObject = this.Get(actionId, false);
                    if (actionObject == null)
                    {
                        throw new ArgumentException(string.Format("No action {0} in this collection.", actionId), "actionId");
                    }
                    currentModuleId = context.ModuleId;
                    moduleId = actionObject.ModuleId;

                    if (!actionObject.CanRemove())
                    {
                        throw new InvalidOperationException(string.Format("Action cannot be removed. Module={0}, ActionModule={1}", currentModuleId, moduleId));
                    }

                    if (this.FindReferencingActions(actionObject, true).Count > 0)
                    {
                        throw new InvalidOperationException("ReferencedAction exists");
                    }

                    removedActionId = actionObject.Id;

                    // The server delete runs before the local removal by id, so a server failure
                    // leaves the local entry in place.
                    actionObject.GetClientAction().Remove(context.InstanceId);

                    // delete action from session
                    base.Remove(actionObject.Id);

                    if (Log.IsInfoEnabled)
                    {
                        Log.InfoFormat("Server data deleted: ActionId={0}", removedActionId);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Fatal(e);
                throw;
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - Remove( int actionId )");
                }
            }
		}
		
		/// <summary>
		/// Removes from the local collection only, with no server call, through the Remove overload
		/// that takes an Action. It returns that overload's result and logs it at Info level.
		/// </summary>
		internal bool RemoveLocal(Action action)
		{
            bool resultValue;

            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(moduleName + ": enter - RemoveLocal( Action a )");
                }

                // Uses the same sync root as the public methods, so a local removal cannot run in
                // the middle of an add or remove in the same context.
                lock (ModuleContextProvider.GetCurrent().GetSyncRoot())
                {
                    resultValue = Remove(action);
                    if (Log.IsInfoEnabled)
                    {
                        Log.InfoFormat("Remove result: {0}", resultValue);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Fatal(e);
                throw;
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(remotingHostName + ": exit - RemoveLocal( Action a )");
                }
            }

            return resultValue;
        }
		
	}
}
