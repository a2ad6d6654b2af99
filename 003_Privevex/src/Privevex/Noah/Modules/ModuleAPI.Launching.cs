/*
 * Starts external module programs for the monitoring application and reads its action data through
 * the shared client connection. Each public member first calls EnsureConnected, then does its
 * work, logs any exception as fatal and rethrows it, and logs its exit in a finally block. The
 * launch methods turn a Module and an optional action id into a child process through
 * LaunchModule, which picks the path from the module's NOAH version: a launcher program for NOAH3
 * and NOAH4, or the module's own executable with a built command line for NOAH5. ActionCollection
 * gathers the actions registered for this instance and returns a read-only snapshot.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Privevex.Noah.ClientIF;
using PRIVEVEX.Noah.CommonUtil;
using IMC.ClientIF;

using log4net;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// PRIVEVEX NOAH-MONITORのアプリケーションからモジュール機能を使用するためのAPIです。
    /// </summary>
    public sealed partial class ModuleAPI : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// 現在の接続を閉じて、モジュール機能を起動します。
        /// </summary>
        /// <param name="module">モジュール機能を指定します。</param>
        /// <param name="unboundAction">アクションを指定します。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CloseAndLaunchWithUnboundAction(Module module, UnboundAction unboundAction)
        {
            // The connection must exist before it is closed, so EnsureConnected runs before
            // Disconnect. Because Disconnect runs before LaunchModule, a failed launch still
            // leaves the connection closed.
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + "が呼び出されました"); }

                EnsureConnected();

                Disconnect();

                // A null action and an UnboundActionId of 0 both mean no action, so LaunchModule
                // gets null and builds a command line without an action id.
                LaunchModule(unboundAction == null || unboundAction.UnboundActionId == 0 ? null : (Int32?)unboundAction.UnboundActionId, "Controller", module);
            }
            catch (Exception aexpt)
            {
                // Every failure is logged as fatal and rethrown with a bare throw, so the caller
                // still sees the original exception and stack trace.
                Trace.Fatal(aexpt);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so each entry log line has a matching exit line.
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + "終了します"); }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void LaunchModule(Int32? actionId, string mode, Module module)
        {
            // NOAH3 and NOAH4 share the launcher path. NOAH5 starts the module directly, and any
            // other version throws InvalidOperationException.
            switch (module.GetNoahVersion())
            {
                case NoahVersionType.NOAH3:
                    LaunchViaLauncher(actionId, mode, module);
                    return;
                case NoahVersionType.NOAH4:
                    LaunchViaLauncher(actionId, mode, module);
                    return;
                case NoahVersionType.NOAH5:
                    CmdLineModuleAPI cmdLine = null;
                    // In Controller mode the action id goes in the second constructor argument.
                    if ("Controller" == mode)
                    {
                        // With no action id, both modes build the same object with every optional
                        // argument null.
                        cmdLine = actionId == null ? new CmdLineModuleAPI(module.ModuleId, null, null, null, null, null) : new CmdLineModuleAPI(module.ModuleId, actionId, null, null, null, null);
                    }
                    if ("Action" == mode)
                    {
                        // In Action mode the id goes in the third constructor argument, so the two
                        // modes differ only in which slot carries the id.
                        cmdLine = actionId == null ? new CmdLineModuleAPI(module.ModuleId, null, null, null, null, null) : new CmdLineModuleAPI(module.ModuleId, null, actionId, null, null, null);
                    }

                    // Only "Controller" and "Action" are accepted for NOAH5; any other mode leaves
                    // cmdLine null and ends here.
                    if (cmdLine == null) { throw new InvalidOperationException("未知のアクションが指定されました。"); }

                    // For NOAH5, ClassId is used as the path of the executable to run, and
                    // UseShellExecute false starts it directly rather than through the shell.
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = module.ClassId;
                    process.StartInfo.Arguments = Util.MakeCmdLineModuleAPI(cmdLine);
                    if (Trace.IsDebugEnabled) { Trace.DebugFormat("コマンドライン：{0}", process.StartInfo.Arguments); }
                    bool started = process.Start();
                    if (Trace.IsDebugEnabled) { Trace.DebugFormat("Process.Start={0}", started); }
                    // Dispose releases this side's handle only; the started module keeps running,
                    // and nothing waits for it to exit.
                    process.Dispose();

                    break;
                default: throw new InvalidOperationException();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void LaunchViaLauncher(Int32? actionId, string mode, Module module)
        {
            // Starts the launcher returned by GetLauncherPath and passes the module's details as
            // positional arguments.
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = GetLauncherPath();
            // ClassId and Name are wrapped in double quotes with inner quotes escaped as \", and
            // null becomes an empty string. For example, ClassId X, Name Y, ModuleId 7, a null
            // actionId and mode Action give "X" "Y" 7  Action NOAH3 followed by the launcher
            // argument. A null actionId adds nothing, which leaves two spaces in a row, and the
            // version is written as its enum name.
            process.StartInfo.Arguments = "\"" + (module.ClassId ?? String.Empty).Replace("\"", "\\\"") + "\" " +
                "\"" + (module.Name ?? String.Empty).Replace("\"", "\\\"") + "\" " +
                module.ModuleId + " " +
                actionId + " " +
                mode + " " +
                module.GetNoahVersion() + " " +
                module.GetLauncherArgument();
            Trace.DebugFormat("コマンドライン：{0}", process.StartInfo.Arguments);
            bool started = process.Start();
            Trace.DebugFormat("Process.Start={0}", started);
            process.Dispose();
        }

        /// <summary>
        /// モジュール機能を起動し、同時にアクションを実行します。
        /// </summary>
        /// <param name="module">モジュール機能を指定します。</param>
        /// <param name="action">アクションを指定します。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LaunchWithAction(Module module, Action action)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + "が呼び出されました"); }

                EnsureConnected();

                // Action ids are always sent in Action mode; a null action sends no id.
                LaunchModule(action == null ? null : (Int32?)action.ActionId, "Action", module);
            }
            catch (Exception aexpt)
            {
                Trace.Fatal(aexpt);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + "終了します"); }
            }
        }

        /// <summary>
        /// モジュール機能を起動し、同時にアクションを実行します。
        /// </summary>
        /// <param name="module">モジュール機能を指定します。</param>
        /// <param name="action">アクションを指定します。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LaunchWithUnboundAction(Module module, UnboundAction action)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + "が呼び出されました"); }

                // Unlike CloseAndLaunchWithUnboundAction, this keeps the current connection open,
                // and an UnboundActionId of 0 is passed on as 0 rather than turned into null.
                EnsureConnected();

                // An unbound action is passed in Controller mode, as CloseAndLaunchWithUnboundAction does.
                LaunchModule(action == null ? null : (Int32?)action.UnboundActionId, "Controller", module);
            }
            catch (Exception aexpt)
            {
                Trace.Fatal(aexpt);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + "終了します"); }
            }
        }

        /// <summary>
        /// eTONA接続を有効にします。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void EnableeTONA()
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + "が呼び出されました"); }

                // Enabling only makes sure a connection exists; if connecting fails, the exception
                // is logged and rethrown.
                EnsureConnected();
            }
            catch (Exception aexpt)
            {
                Trace.Fatal(aexpt);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + "が呼び出しから抜けました"); }
            }
        }

        /// <summary>
        /// NOAHアクションカテゴリを取得します。
        /// </summary>
        public ActionCategories ActionCategories
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + "が呼び出されました"); }

                    // Each read of the property connects if needed and asks again for the value,
                    // with no caching here.
                    EnsureConnected();

                    return GetActionCategoriesValue();
                }
                catch (Exception aexpt)
                {
                    Trace.Fatal(aexpt);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + "が呼び出しから抜けました"); }
                }
            }
        }

        /// <summary>
        /// NOAHアクションの情報を取得します。
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Action> ActionCollection
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Declared outside the try block but used only inside it; each read builds a new
                // container.
                Actions actions = null;

                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + "が呼び出されました"); }
                    EnsureConnected();

                    actions = new Actions();
                    // アクションカテゴリの指定
                    foreach (IAction iaction in ((IClientCore)ClientConnection.Instance.GetRegistration().GetClientCore()).GetActionCollection(ClientConnection.Instance.GetRegistration().InstanceId, GetCurrentActionCategories()))
                    {
                        // Actions marked as removed for this client's instance id are skipped, so
                        // only live ones are returned.
                        if (iaction.IsRemoved(ClientConnection.Instance.GetRegistration().InstanceId))
                        {
                            continue;
                        }
                        // Each Action is built with a reference to the container that holds it.
                        actions.AddAction(new Action(iaction, actions));
                    }

                    // The container is copied into a plain list and wrapped read-only, so callers
                    // cannot add or remove entries. If there are no actions, the result is an
                    // empty collection, not null.
                    List<Action> actionList = new List<Action>();
                    foreach (Action action in actions)
                    {
                        actionList.Add(action);
                    }
                    return actionList.AsReadOnly();
                }
                catch (Exception aexpt)
                {
                    Trace.Fatal(aexpt);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + "が呼び出しから抜けました"); }
                }
            }
        }
    }
}
