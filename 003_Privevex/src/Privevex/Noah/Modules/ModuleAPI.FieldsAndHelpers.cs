using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules.EntryPoints;
using log4net;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The fields of ModuleAPI that its other parts share, its connection and its private helpers.
    /// </summary>
    public sealed partial class ModuleAPI
    {
        #region Fields

        private static ILog log { get { return Trace; } }

        /// <summary>Set by the short Connect overloads: a failed connect throws instead of returning a ConnectRes.</summary>
        private bool _throwOnConnectFailure;

        /// <summary>The key ConnectModule gave for this module; RemoveUser hands it back.</summary>
        private int _userKey;

        /// <summary>Keeps the unbound actions and handles their server events.</summary>
        private readonly ModuleAPIImpl moduleEventHandler = new ModuleAPIImpl();

        /// <summary>The module alias; 0 when none is set.</summary>
        private int _moduleAlias;

        /// <summary>The connected module's id.</summary>
        private int _connectedModuleId;

        /// <summary>True once disposed.</summary>
        private bool _disposed;

        /// <summary>The client connection this module registered its callbacks on; null before Connect and after Dispose.</summary>
        private ModuleContext clientConnection;

        /// <summary>Where handled server events go on to the EventPublisher; null until EventPublisher is read.</summary>
        private Internal.Subscriber eventSink { get { return _subscriber; } }

        private readonly int processId = Process.GetCurrentProcess().Id;

        /// <summary>The id this module acts under (the alias when one is set).</summary>
        private int ModuleId { get { return GetModuleId(); } }

        #endregion

        #region The connection

        private ModuleContext ModuleClient { get { return ClientConnection.Instance; } }

        /// <summary>The server's client object of the connection; null while not connected.</summary>
        private object ClientBase { get { return ClientConnection.Instance.GetNoahClient(); } }

        private IClientCore ModuleConnection { get { return ClientConnection.Instance.GetNoahClient(); } }

        /// <summary>The server calls of a module name the client by the connection's instance id.</summary>
        private int UserId { get { return ClientConnection.Instance.InstanceId; } }

        /// <summary>True while this module holds callbacks on the client connection.</summary>
        private bool IsConnected { get { return clientConnection != null; } }

        private INoah GetNoah()
        {
            return Common.GetNoah();
        }

        private ModuleRegistration ModuleRegistration { get { return ModuleRegistration.Current; } }

        /// <summary>
        /// Attaches this module's event handler and callback handler to the process's client
        /// connection, opening it when it is not open yet.
        /// </summary>
        private void RegisterCallback(int moduleId, ICallbackHandler callback)
        {
            FENRATEC.NoahClientSession.NCEventHandler handler = new FENRATEC.NoahClientSession.NCEventHandler(HandleEvent);
            ModuleContext connection = ClientConnection.Instance;
            // An open connection keeps the handler it was opened with, so it is set here too.
            connection.SetCallbackHandler(handler, callback);
            connection.Open(handler, moduleId, callback);
            clientConnection = connection;
        }

        private void ConnectEvents(int moduleId)
        {
            SetModule(moduleId);
        }

        /// <summary>
        /// Releases what connecting took: this module's events on the server and the client connection.
        /// </summary>
        private void RemoteObjects_Dispose()
        {
            clientConnection = null;
            DetachFromNoah();
        }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose and InvalidOperationException before a
        /// successful Connect.
        /// </summary>
        private void EnsureConnected()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (!_initialized)
            {
                throw new InvalidOperationException("Module is not connected");
            }
        }

        /// <summary>Records in the log which API call ran.</summary>
        private void AddBreadCrumbItem([CallerMemberName] string caller = null)
        {
            if (Trace.IsDebugEnabled)
            {
                Trace.DebugFormat("Breadcrumb: {0}", caller);
            }
        }

        private void OnActionCallback(int action, ICallbackHandler caller)
        {
            if (Trace.IsDebugEnabled)
            {
                Trace.DebugFormat("Action callback {0}", action);
            }
        }

        #endregion

        #region Launching

        private static void CloseAndLaunch(int? actionId, string mode, Module module)
        {
            LaunchModule(actionId, mode, module);
        }

        /// <summary>
        /// The shared launcher of version 3 and 4 modules, in the PRIVEVEX folder under the common
        /// program files.
        /// </summary>
        private static string GetLauncherPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "PRIVEVEX", "ModuleLauncher.exe");
        }

        #endregion

        #region Actions and unbound actions

        private ActionCategories GetActionCategoriesValue()
        {
            return new ActionCategories(NoahConstDef.ConstData.GetDataTypes());
        }

        /// <summary>The data type codes of the action categories.</summary>
        private short[] GetCurrentActionCategories()
        {
            return GetActionCategoriesValue().Select(dataType => dataType.Code).Distinct().ToArray();
        }

        private UnboundAction[] GetAllActions()
        {
            return moduleEventHandler.UnBoundActionMap.ToArray();
        }

        #endregion

        #region Module alias

        private bool IsAliasAllowed(int aliasId)
        {
            return CanReplaceManufacturer(aliasId);
        }

        /// <summary>
        /// The values the predicates of CanReplaceManufacturer read.
        /// </summary>
        private sealed class AliasMatch
        {
            internal int requestedAliasId;
            internal ModuleAPI api;
            internal int instanceId;

            /// <summary>True for the alias whose own module is the requested one.</summary>
            internal bool IsRequestedAlias(IModuleAlias alias)
            {
                return Key(alias.ManModIds(instanceId)) == requestedAliasId;
            }

            /// <summary>True for a replaceable module that is the current one.</summary>
            internal bool IsCurrentModule(IManufacModulIds ids)
            {
                return Key(ids) == api.GetModuleId();
            }

            private int Key(IManufacModulIds ids)
            {
                return (ids.ManufactureID(instanceId) << 16) + ids.ManufactureModuleID(instanceId);
            }
        }

        #endregion

        #region Server calls

        private static class ApiClient
        {
            internal static void UpdateModuleContext(object client, int moduleId, int patientId, int manufacturerCode, string identification)
            {
                ((IClientCore)client).UpdateModuleContext(moduleId, patientId, manufacturerCode, identification);
            }

            internal static void DeleteModuleContext(object client, int moduleId, int patientId, int manufacturerCode, string identification)
            {
                ((IClientCore)client).DeleteModuleContext(moduleId, patientId, manufacturerCode, identification);
            }

            internal static bool StartNoahGUI(object client, int moduleId)
            {
                return ((IClientCore)client).StartNoahGUI(moduleId);
            }
        }

        #endregion

        #region Helpers of HandleEvent

        private static NCEventType GetEventType(INCEventArgs args) { return args.EventType; }

        private static bool IsDebugEnabled(object logger) { return ((ILog)logger).IsDebugEnabled; }

        private static void LogDebugFormat(object logger, string format, params object[] args) { ((ILog)logger).DebugFormat(format, args); }

        private static void LogDebugFormatArgs(object logger, string format, object[] args) { LogDebugFormat(logger, format, args); }

        private static void LogMessage(object logger, string message) { ((ILog)logger).Info(message); }

        private static object GetEventParam1(INCEventArgs args) { return args.ActionId; }

        private static object GetEventParam2(INCEventArgs args) { return args.SessionId; }

        private static object GetEventData(INCEventArgs args) { return args.ActionIds; }

        private static object GetPatientId(Patient patient) { return patient.ID; }

        private static object GetServer() { return ClientConnection.Instance; }

        private static object GetServerHost(object server) { return ((ModuleContext)server).GetNoahClient(); }

        private static object GetServerContext(object server) { return ((ModuleContext)server).InstanceId; }

        private object GetSessionToken() { return _userKey; }

        private static object GetUserKey(object host, object context) { return host; }

        private static object GetPatientKey(object host, object context) { return host; }

        /// <summary>The server's current user of the connection.</summary>
        private static object CreateUserData(object key, object context, object token) { return ((IClientCore)key).CurrentUser((int)context); }

        /// <summary>The server's current patient of the connection.</summary>
        private static object CreatePatientData(object key, object context, object token) { return ((IClientCore)key).CurrentPatient((int)context); }

        /// <summary>
        /// Reads the user again from userData, or from the server when it is null. When the server
        /// has no user any more, the cached user is dropped.
        /// </summary>
        private void RefreshUser(User user, object userData, bool force)
        {
            IUser source = (IUser)(userData ?? ModuleConnection.CurrentUser(UserId));
            if (source == null)
            {
                CurrentUser = null;
                return;
            }
            user.Id = source.ID(UserId);
        }

        /// <summary>
        /// Loads the patient again from patientData, or from the server when it is null. When the
        /// server has no current patient any more, the cached patient is dropped.
        /// </summary>
        private void RefreshPatient(Patient patient, object patientData, bool force)
        {
            IPatient source = (IPatient)(patientData ?? ModuleConnection.CurrentPatient(UserId));
            if (source == null)
            {
                CurrentPatient = null;
                return;
            }
            patient.Load(source);
        }

        /// <summary>The module's data on the server: the current patient with its sessions and actions.</summary>
        private object GetModuleData()
        {
            return ModuleConnection.CurrentPatient(UserId);
        }

        private void ReloadModuleData(object data)
        {
            Patient patient = m_patient;
            if (patient != null)
            {
                RefreshPatient(patient, data, true);
            }
        }

        /// <summary>
        /// After the server connection came back: unless keepCache is set, the connection's cached
        /// server properties are dropped, so the next read asks the server again.
        /// </summary>
        private static void UpdateServerState(object server, bool keepCache)
        {
            if (!keepCache)
            {
                ((ModuleContext)server).SetNoahProperties(null);
            }
        }

        private static bool DispatchEvent(object handler, INCEventArgs args) { return ((IChain)handler).HandleRequest(args); }

        private static void ForwardEvent(object sink, INCEventArgs args) { ((FENRATEC.EventDispatcher)sink).Post(args); }

        #endregion
    }
}
