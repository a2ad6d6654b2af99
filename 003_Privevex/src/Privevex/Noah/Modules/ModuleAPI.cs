/*
 * ModuleAPI sets up log4net once per process, tracks the action, module and print settings read
 * from the command line, and hands out a shared event publisher. The static constructor tags log
 * output with the process id, loads logging configuration and then creates the logger, so every
 * instance logs through an already configured repository. Each instance writes environment
 * diagnostics, copies the parsed command-line values into read-only fields and a LaunchInfo, and
 * then calls AttachToNoah. The EventPublisher property creates a publisher and its subscriber as a
 * pair on first read. HandleModuleAvailabilityStatus starts an action dispatch unless one is
 * running and makes sure an ActionStatus exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using PRIVEVEX.Noah.CommonUtil;
using Privevex.Noah.Modules.Internal;
using log4net;
using log4net.Config;

namespace Privevex.Noah.Modules
{
	/// <summary>
	/// Provides the module API.
	/// </summary>
	public sealed partial class ModuleAPI : MarshalByRefObject, IDisposable
	{
        #region Fields
        /// <summary>
        /// Text placed before the debug messages written on entering a member.
        /// </summary>
        private static readonly String EntryLogPrefix = "PluginAssemblies";
        /// <summary>
        /// Text placed before the debug messages written on leaving a member, from a finally block
        /// so it appears even when the member throws.
        /// </summary>
        private static readonly String ExitLogPrefix = "EventPublisher";

        private static readonly string TraceDir = @"PRIVEVEX\MCL";
        private static readonly string TraceFile = "_Trace.log";
        /// <summary>
        /// Assigned once in the static constructor, after logging has been configured.
        /// </summary>
        private static readonly ILog Trace;

        private Module _module = null;
        private bool _initialized = false;
        private bool _checkoutCalled = false;
        private int _actionId;
        private int _archiveActionID;
        private int _unboundActionId;
        private EventPublisher _eventPublisher;
        private Subscriber _subscriber;

        /// <summary>
        /// These stay null when the command line lacks the value or when parsing throws, because
        /// the constructor's parse catch swallows the error.
        /// </summary>
        private readonly int? m_actionId;
        private readonly int? m_archiveActionId;
        private readonly int? m_unboundActionId;
        private readonly int? m_moduleId;
        private readonly bool? m_print;
        private readonly DateTime? m_actionGroup;

        /// <summary>
        /// Stays null if reading the command line fails.
        /// </summary>
        private readonly LaunchInfo m_launchInfo;
        private bool m_launch = false;

        private ActionStatus m_actionStatus;
        private User _user;
        private Patient m_patient = null;
        /// <summary>
        /// Guards the one-time creation of the publisher and subscriber pair.
        /// </summary>
        private readonly object m_SyncLock = new object();
        #endregion
		#region Constructors
		static ModuleAPI()
		{
            // Set before configuration so layouts that use the pid property have it from the first
            // logged message.
            GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id.ToString();

            ConfigureLogging();

            // The logger is named after ModuleAPI and created only after ConfigureLogging, so it
            // belongs to the configured repository.
            Trace = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}

        private static void ConfigureLogging()
        {
            // The local candidate is the executing assembly's own path plus ".config", so the
            // shared file under CommonApplicationData\PRIVEVEX takes the same file name and both
            // can be edited in the same form.
            string localConfigFile = Assembly.GetExecutingAssembly().Location + ".config";
            // For example, an assembly at C:\bin\X.dll gives C:\bin\X.dll.config locally and
            // CommonApplicationData\PRIVEVEX\X.dll.config as the shared candidate.
            string sharedConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                String.Format(@"PRIVEVEX{0}{1}", Path.DirectorySeparatorChar, Path.GetFileName(localConfigFile)));

            // Prefer the shared configuration, fall back to the one beside the assembly.
            FileInfo configFile = new FileInfo(sharedConfigFile);
            if (!configFile.Exists)
                configFile = new FileInfo(localConfigFile);

            // If neither file exists, log4net stays unconfigured. ConfigureAndWatch also reloads
            // the file when it changes on disk.
            if (configFile.Exists)
                XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(), configFile);
        }

        public EventPublisher EventPublisher
        {
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                        Trace.Debug(EntryLogPrefix + " EventPublisher");

                    // The publisher and its subscriber are created together on first read and then
                    // reused; m_SyncLock makes concurrent first reads create one pair.
                    lock (m_SyncLock)
                    {
                        if (_eventPublisher == null)
                        {
                            _eventPublisher = new EventPublisher();
                            _subscriber = new Subscriber(_eventPublisher);
                        }
                    }

                    return _eventPublisher;
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                        Trace.Debug(ExitLogPrefix + " EventPublisher");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleAPI"/> class.
        /// </summary>
        public ModuleAPI()
        {
            // This outer catch covers AttachToNoah in particular: its failure is logged and
            // rethrown, so construction fails.
            try
            {
                if (Trace.IsDebugEnabled)
                    Trace.Debug(EntryLogPrefix + "Start Parameter Bearing Constructor");

                // Environment diagnostics are collected only when Info logging is on.
                if (Trace.IsInfoEnabled)
                {
                    Trace.InfoFormat("Machine name: {0}", Environment.MachineName);
                    Trace.InfoFormat("User name: {0}", Environment.UserName);
                    Trace.InfoFormat("Processor count: {0}", Environment.ProcessorCount);
                    Trace.InfoFormat("OS version: {0}", Environment.OSVersion);
                    Trace.InfoFormat("CLR version: {0}", Environment.Version);
                    Trace.InfoFormat("Current directory: {0}", Environment.CurrentDirectory);

                    // Each assembly lookup has its own try, so a failure is logged without
                    // stopping the constructor. GetEntryAssembly returns null when there is no
                    // managed entry point, and the exception that follows ends up in this catch.
                    try
                    {
                        Assembly assembly = Assembly.GetEntryAssembly();
                        // An empty Location, as for an assembly loaded from bytes, skips these
                        // lines.
                        if (!string.IsNullOrEmpty(assembly.Location))
                        {
                            Trace.InfoFormat("Current entrypoint assembly version: '{0}'.", assembly.GetName().Version);
                            Trace.InfoFormat("Current entrypoint assembly: '{0}'.", assembly.FullName);
                            Trace.InfoFormat("Current entrypoint assembly location: '{0}'.", assembly.Location);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.Error("Unexpected failure in debugging getting entry assembly.", e);
                    }

                    try
                    {
                        Assembly executingAssembly = Assembly.GetExecutingAssembly();
                        if (!string.IsNullOrEmpty(executingAssembly.Location))
                        {
                            Trace.InfoFormat("Current executing assembly version: '{0}'.", executingAssembly.GetName().Version);
                            Trace.InfoFormat("Current executing assembly: '{0}'.", executingAssembly.FullName);
                            Trace.InfoFormat("Binary directory path: '{0}'.", Path.GetFullPath(Path.GetDirectoryName(executingAssembly.Location)));
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.Error("Unexpected failure in debugging getting executing assembly.", e);
                    }

                    Trace.InfoFormat("Command line: {0}", Environment.CommandLine);
                    Trace.InfoFormat("Current user: {0}", WindowsIdentity.GetCurrent().Name);
                }

                Trace.DebugFormat("Reading command line parameters.");

                try
                {
                    // Receives the raw argument array, whose first element is the program path.
                    CmdLineModuleAPI cmdLine = CmdLineModuleAPI.GetInstance(Environment.GetCommandLineArgs());

                    m_actionId = cmdLine.ActionID;
                    m_archiveActionId = cmdLine.ArchivedActionID;
                    m_unboundActionId = cmdLine.UnboundActionID;
                    m_moduleId = cmdLine.ModuleID;
                    m_actionGroup = cmdLine.ActionGroup;
                    m_print = cmdLine.Print;

                    m_launchInfo = new LaunchInfo();
                    m_launchInfo.ModuleId = m_moduleId;
                    m_launchInfo.ActionGroup = m_actionGroup;
                    // A missing print switch leaves m_print null, so LaunchInfo.Print becomes
                    // false.
                    m_launchInfo.Print = m_print ?? false;

                    Trace.DebugFormat("Action ID: {0}, ArchivedActionID: {1}, UnboundActionID: {2}, M_Module Id: {3}, Action Group Id: {4}, M_print: {5}",
                        m_actionId, m_archiveActionId, m_unboundActionId, m_moduleId, m_actionGroup, m_print);
                }
                catch (Exception e)
                {
                    Trace.Error("Exception in Constructor of ModuleAPI", e);
                }

                // Runs whether or not the command line was read successfully.
                AttachToNoah();
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                    Trace.Debug(ExitLogPrefix + "End Parameter Bearing Constructor");
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Dispatches only when no dispatch is already in progress, so a call made during dispatch
        /// does not start a second, nested one. The caller is handed on to OnActionCallback through
        /// the dispatcher.
        /// </summary>
        private void HandleModuleAvailabilityStatus(int action, ICallbackHandler caller)
        {
            if (!ActionDispatcher.Current.IsDispatching)
                ActionDispatcher.Current.Dispatch(new ActionDispatcher.ActionCallback(OnActionCallback), action, caller);

            // Created on the first call and reused after that.
            if (m_actionStatus == null)
                m_actionStatus = new ActionStatus();
        }
        #endregion
    }
}
