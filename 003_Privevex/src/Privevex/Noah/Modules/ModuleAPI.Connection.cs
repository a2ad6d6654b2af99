using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net; 
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    public sealed partial class ModuleAPI : MarshalByRefObject, IDisposable
    {
        #region Public methods
        /// <summary>
        /// An overloaded method that calls the original method with two parameters with default values for the rest.
        /// <seealso cref="ModuleAPI.Connect(int, ICallbackHandler, bool, bool)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect(int moduleId, ICallbackHandler callback)
        {
            // The flag set here makes a non-success code from the client throw
            // InvalidOperationException instead of being turned into a ConnectRes, so callers of
            // this void overload cannot miss a failed connection. It is cleared again afterwards,
            // so it holds only for this call.
            _throwOnConnectFailure = true;
            try
            {
                this.Connect(moduleId, callback, false, false);
            }
            finally
            {
                _throwOnConnectFailure = false;
            }
        }

        /// <summary>
        /// An overloaded method that calls the original method with two parameters with default values for the rest.
        /// <seealso cref="ModuleAPI.Connect(int, ICallbackHandler, bool, bool)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect(int moduleId, ICallbackHandler callback, bool ConnectAsPrintHandler)
        {
            // Same as above: setting the flag before delegating makes any non-success code throw,
            // since this overload has no return value to report it.
            _throwOnConnectFailure = true;
            try
            {
                this.Connect(moduleId, callback, ConnectAsPrintHandler, false);
            }
            finally
            {
                _throwOnConnectFailure = false;
            }
        }

        /// <summary>
        /// Connects to the NOAH Event Handler, builds the UnbouneActions collection and connects NOAH Events.
        /// </summary>
        /// <param name="moduleId">Module identifier which is assigned for initialization</param>
        /// <param name="callback">Local object that implements the ICallbackHandler interface</param>
        /// <param name="connectAsPrintHandler">specify if the module is a print handler module</param>
        /// <param name="switchPatientWithoutDisconnect">specify if the module need to switch patient without dissconnecting</param>
        /// <exception cref="ArgumentNullException">Parameter callback is null.</exception>
        /// <exception cref="InvalidOperationException">The module is already connected.</exception>
        /// <returns>Returns the result of the connection</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConnectRes Connect(int moduleId, ICallbackHandler callback, bool connectAsPrintHandler, bool switchPatientWithoutDisconnect)
        {
            ConnectRes resultOfExecution;

            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "Connect");
                }

                if (callback == null)
                {
                    throw new ArgumentNullException("callback", NOAHStrings.DA0129);
                }

                object launchData;
                resultOfExecution = this.ConnectToClient(moduleId, callback, connectAsPrintHandler, switchPatientWithoutDisconnect, out launchData);

                // The session data is published to the AppDomain even when ConnectToClient
                // returned a failure ConnectRes rather than throwing.
                AppDomain.CurrentDomain.SetData("SessionId", ClientConnection.Instance.SessionId);
                AppDomain.CurrentDomain.SetData("SessionOwner", ClientConnection.Instance.SessionOwner);

                // The launch info is filled after connecting because the action lookups below need
                // the session that ConnectModule establishes.
                m_launchInfo.LaunchData = launchData;
                m_launchInfo.Action = getActionId(m_actionId);
                // This lookup gives null if the id is set but no unbound action matches.
                m_launchInfo.UnboundAction = getUnboundActionById(m_unboundActionId);
            }
            catch (Exception exp)
            {
                Trace.Fatal(NOAHStrings.DA0130, exp);
                // The plain throw rethrows the exception with its original stack trace after the
                // failure has been logged.
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "Connect");
                }
            }

            return resultOfExecution;
        }

        /// <summary>
        /// Returns NoahProperties instance
        /// </summary>
        /// <returns>Return NoahProperties object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NoahProperties GetNoahProperties()
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "GetNOAHProperties");
                }

                return ClientConnection.Instance.GetNoahProperties();

            }
            catch (Exception exp)
            {
                Trace.Error(exp);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "GetNOAHProperties");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ConnectRes ConnectToClient(int moduleId, ICallbackHandler callback, bool connectAsPrintHandler, bool switchPatientWithoutDisconnect, out object launchData)
        {
            // This check runs before the lock. A second Connect after a successful one throws here
            // without touching the client.
            if (_initialized)
            {
                Trace.Warn("Module is already connected");
                throw new InvalidOperationException("Module is already connected");
            }

            ConnectRes resultOfExecution;
            // Callback registration and ConnectModule run under the shared connection's SyncRoot,
            // so both happen as one step with respect to other users of the connection.
            lock (ClientConnection.Instance.SyncRoot)
            {
                RegisterCallback(moduleId, callback);

                ClientIF.NCRCode nRet = ClientConnection.Instance.ClientCore.ConnectModule(ClientConnection.Instance.SessionId, moduleId, connectAsPrintHandler, switchPatientWithoutDisconnect, out launchData, out _userKey);

                if (Trace.IsInfoEnabled)
                {
                    Trace.InfoFormat("ConnectModule returned {0}", nRet);
                }

                // The default value of NCRCode counts as success; any other code is a failure and
                // goes down this branch.
                if (nRet != default(ClientIF.NCRCode))
                {
                    // Clear the callback handler that was registered above, so a failed connection
                    // does not leave the module's callback attached to the shared client
                    // connection.
                    ClientConnection.Instance.SetCallbackHandler(null, null);

                    // Whether a failure throws or is returned depends on this flag, which the short
                    // overloads set for their own call only.
                    if (_throwOnConnectFailure)
                    {
                        throw new InvalidOperationException("Connect failed: " + nRet);
                    }

                    // Only reached when the flag is not set. The known failure codes become
                    // ConnectRes values, and an unrecognised code throws ArgumentException.
                    resultOfExecution = this.ParseConnectResult(nRet);
                }
                else
                {
                    // The connected state is set only on success and before the unbound actions
                    // are built and events connected. A failure in either of those two calls still
                    // leaves the module marked as connected.
                    _initialized = true;
                    moduleEventHandler.AddUnBoundAction();
                    ConnectEvents(moduleId);
                    resultOfExecution = ConnectRes.Ok;
                }
            }

            return resultOfExecution;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Action getActionId(int? actionId)
        {

            // Returns null when there is no action id or no current session. This lets a module
            // that was launched without an action still connect.
            if (actionId != null && ModuleContext.SessionManager.GetInstance().GetCurrentSession() != null)
            {
                return GetActionById((int) actionId);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Action GetActionById(int actionId)
        {
            // With no current patient no action can be found, so the result is null rather than an
            // exception.
            if (CurrentPatient == null)
            {
                return null;
            }

            Sessions sessions = CurrentPatient.Sessions;
            if (sessions == null)
            {
                return null;
            }

            // Searches every session of the current patient and returns the first action with a
            // matching id. Null sessions and sessions without actions are skipped.
            foreach (Session session in sessions)
            {
                if (session != null && session.Actions != null)
                {
                    foreach (Action action in session.Actions)
                    {
                        if (action.ActionId == actionId)
                        {
                            return action;
                        }
                    }
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private UnboundAction getUnboundActionById(int? actionId)
        {
            if (actionId != null && ModuleContext.SessionManager.GetInstance().GetCurrentSession() != null)
            {
                // Null when no unbound action has this id.
                return this.UnboundActionCollection.FirstOrDefault(u => u.ActionId == actionId);
            }
            return null;
        }

        /// <summary>
        ///  Returns the information related to the current action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LaunchInfo GetLaunchInfo()
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "GetLaunchInfo");
                }
                return m_launchInfo;
            }
            catch (Exception exp)
            {
                Trace.Error(exp);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "GetLaunchInfo");
                }
            }

        }

        /// <summary>
        /// Disconnects from the NOAH Event Handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Disconnect()
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "Disconnect");
                }

                // Disconnect goes through Dispose, so disconnecting and disposing release the same
                // resources.
                Dispose();
            }
            catch (Exception exp)
            {
                Trace.Error(exp);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "Disconnect");
                }
            }
        }

        /// <summary>
        ///  Disconnect, connect to the new Action and Launch a new Screen.
        /// </summary>
        /// <param name="module">A module to launch</param>
        /// <param name="action">An action which the module corresponds to.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseAndLaunchWithAction(Module module, Action action)
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "CloseAndLaunchWithAction");
                }
                // The breadcrumb is added before disconnecting, so it is recorded even if the
                // disconnect or relaunch throws.
                AddBreadCrumbItem();
                //Disconnect from  NOAH server
                this.Disconnect();

                //Connect to NOAH server
                int? actionId;
                // An ActionId of 0 is treated the same as a missing action, so the relaunch
                // happens without an action id.
                if (action == null || action.ActionId == 0)
                {
                    actionId = null;
                }
                else
                {
                    actionId = action.ActionId;
                }
                // Runs after Disconnect, so the module is already disconnected when the new launch
                // is requested.
                CloseAndLaunch(actionId, NOAHStrings.A_NOAH0181, module);
            }
            catch (Exception exp)
            {
                Trace.Error(exp);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "CloseAndLaunchWithAction");
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the unbound events that occurred between the given start and end dates.
        /// Unbound events are events that could not be bound to an action at the time the event was reported. 
        /// For example, the arrival of a new pathology report happens independently of a specific clinical action. Therefore it would be unbound when reported.
        /// </summary>
        /// <returns>A read-only collection containing the unbound events within the given period.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReadOnlyCollection<UnboundAction> UnboundActions(DateTime startDate, DateTime endDate)
        {
            IEnumerable<UnboundAction> whereunboundaction;

            //declair local variable
            List<UnboundAction> returnList;

            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "UnboundActions");
                }

                AddBreadCrumbItem();
                UnboundActions unboundActions = moduleEventHandler.UnBoundActionMap;

                // Both bounds are inclusive. For example, an event at exactly endDate is included.
                // If startDate is later than endDate the result is empty.
                whereunboundaction = from unboundaction in unboundActions
                                     where unboundaction.OccurrenceTime >= startDate
                                                                         && unboundaction.OccurrenceTime <= endDate
                                     select unboundaction;

                // The matches are copied into a new list, so the read-only result does not change
                // if the underlying unbound actions change later.
                returnList = new List<UnboundAction>();

                foreach (var action in whereunboundaction)
                {
                    returnList.Add(action);
                }

                return returnList.AsReadOnly();
            }
            catch (Exception exp)
            {
                Trace.Fatal(exp);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "UnboundActions");
                }
            }
        }

        public UnboundActions UnboundActionCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + "UnboundActionCollection");
                    }

                    AddBreadCrumbItem();
                    // Returns the live collection, not a copy, unlike UnboundActions(DateTime,
                    // DateTime).
                    return moduleEventHandler.UnBoundActionMap;
                }
                catch (Exception exp)
                {
                    Trace.Error(exp);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + "UnboundActionCollection");
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ConnectRes ParseConnectResult(ClientIF.NCRCode nRet)
        {
            // Fail is only a starting value; every handled case replaces it, and unknown codes
            // throw before it is returned.
            ConnectRes res = ConnectRes.Fail;
            string errLog;
            switch (nRet)
            {
                case ClientIF.NCRCode.NCR_ModuleNotRegistered:
                    res = ConnectRes.ModuleNotRegistered;
                    break;
                case ClientIF.NCRCode.NCR_ModuleCategoryDoNotExist:
                    res = ConnectRes.ModuleCategoryDoNotExist;
                    break;
                // NoActionAvailable from the client is reported to callers as
                // TooManyRunningModulesOfSameCategory.
                case ClientIF.NCRCode.NCR_NoActionAvailable:
                    res = ConnectRes.TooManyRunningModulesOfSameCategory;
                    break;
                case ClientIF.NCRCode.NCR_ModuleAlreadyRunning:
                    res = ConnectRes.ModuleAlreadyRunning;
                    break;
                default:
                    // The code's name is written into the message so the log shows which value
                    // could not be mapped.
                    errLog = string.Concat(nRet, " is unknown value");
                    Trace.Warn(errLog);
                    throw new ArgumentException(errLog);
            }
            return res;
        }
    }  
   
    /// <summary>
    /// Defines the values returned when calling Connect
    /// </summary>
    public enum ConnectRes
    {
        /// <summary>
        /// Module connection succeded
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Module Alread connected
        /// </summary>
        ModuleAlreadyRunning = 1,

        /// <summary>
        /// Module category is not defined
        /// </summary>
        ModuleCategoryDoNotExist,

        /// <summary>
        /// Module is not registered
        /// </summary>
        ModuleNotRegistered,

        /// <summary>
        /// There are too many running modules of the same modulecategory type
        /// </summary>
        TooManyRunningModulesOfSameCategory,

        /// <summary>
        /// Generic Fail
        /// </summary>
        Fail
    }
}
