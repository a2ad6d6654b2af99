/*
 * Exposes patient-setup and manufacturer-setup operations over the remote ModuleConnection,
 * together with teardown of the API session. Most data calls share one shape: a debug entry trace,
 * EnsureConnected, one remote call keyed by UserId, and conversion of the returned array between
 * the ClientIF types and this module's types. Failures are logged and rethrown, and an exit trace
 * runs in finally. The private converters copy arrays element by element, keeping length and order
 * and mapping a null array to null. Deleting a manufacturer setup reuses the put path, and Dispose
 * ends the server session under SyncRoot before unhooking the domain-unload handler.
 */
using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Privevex.Noah.Modules
{
    public sealed partial class ModuleAPI : MarshalByRefObject, IDisposable
	{
        /// <summary>
        /// Reads CurrentPatient.PatientId only after EnsureConnected, so a current patient must be
        /// set by then. Unlike GetPatientsSetupEx, it passes true as the last argument and converts
        /// with ConvertPatientSetup into NoahDataObjects types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public NoahDataObjects.PatientSetup[] GetPatientsSetup()
        {
            Privevex.Noah.ClientIF.PatientSetup[] returnSetup = null;
            try
			{
                if (log4net.l.log.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                // The cast assumes the server returns a ClientIF PatientSetup array. Any other
                // type raises InvalidCastException, which the catch logs and rethrows.
                returnSetup = (Privevex.Noah.ClientIF.PatientSetup[])ModuleConnection.GetPatientsSetup(UserId, CurrentPatient.PatientId, GetModuleId(), true);

                return ConvertPatientSetup(returnSetup);
			}
            catch (Exception ex)
			{
                Trace.Error(ex);
                // A bare throw keeps the original stack trace, so callers see the remote or cast
                // failure unchanged after it has been logged.
                throw;
            }
			finally
			{
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
			}
        }

        /// <summary>
        /// Company-module variant: no patient id is sent, only UserId, the module id and true as
        /// the final flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public NoahDataObjects.PatientSetup[] GetPatientSetupForCompanyModules()
        {
            try
            {

                if (log4net.l.log.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                Privevex.Noah.ClientIF.PatientSetup[] returnSetup = (Privevex.Noah.ClientIF.PatientSetup[])ModuleConnection.GetPatientSetupForCompanyModules(UserId,
                                                                                                             GetModuleId(), true);

                return ConvertPatientSetup(returnSetup);

            }
            catch (Exception ex)
            {
                Trace.Error(ex);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
            }
        }


        /// <summary>
        /// Shared by both Ex getters. It turns ClientIF setups into this module's PatientSetup
        /// objects by copying ID, CreateDate, PatientId, ModuleId and Setup into fresh instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PatientSetup[] ConvertPatientSetups(Privevex.Noah.ClientIF.PatientSetup[] returnSetup)
        {
            if (returnSetup == null)
            {
                return null;
            }

            // The result keeps the input's length and order, so index i here matches index i from
            // the server. An empty input gives an empty array rather than null.
            PatientSetup[] boundSetup = new PatientSetup[ returnSetup.Length ];

            for(int iLoop = 0; iLoop < returnSetup.Length; iLoop++)
            {
                boundSetup[iLoop] = new PatientSetup();
                boundSetup[iLoop].ID = returnSetup[iLoop].ID ;
                boundSetup[iLoop].CreateDate = returnSetup[iLoop].CreateDate ;
                boundSetup[iLoop].PatientId = returnSetup[iLoop].PatientId ;
                boundSetup[iLoop].ModuleId = returnSetup[iLoop].ModuleId ;
                // Setup is assigned by reference, not cloned, so the new object and the returned
                // server object share the same value.
                boundSetup[iLoop].Setup = returnSetup[iLoop].Setup ;
            }

            return boundSetup;
        }

        /// <summary>
        /// Same query as GetPatientsSetup, but it passes false as the last argument and returns
        /// this module's PatientSetup type through ConvertPatientSetups.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PatientSetup[] GetPatientsSetupEx()
        {
            try
            {
                if (log4net.l.log.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                return ConvertPatientSetups((Privevex.Noah.ClientIF.PatientSetup[])ModuleConnection.GetPatientsSetup(
                            UserId,
                            CurrentPatient.PatientId, GetModuleId(), false));

            }
            catch (Exception ex)
            {
                Trace.Error(ex);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
            }
        }

        /// <summary>
        /// Same query as GetPatientSetupForCompanyModules, but it passes false as the last argument
        /// and converts through ConvertPatientSetups.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PatientSetup[] GetPatientSetupForCompanyModulesEx()
        {
            try
            {

                if (log4net.l.log.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                return ConvertPatientSetups((Privevex.Noah.ClientIF.PatientSetup[])ModuleConnection.GetPatientSetupForCompanyModules(
                            UserId,
                            GetModuleId(), false));

            }
            catch (Exception ex)
            {
                Trace.Error(ex);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
            }
        }

        // NOAHサーバの終了を検出する
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNoahAlive()
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                // Any exception from EnsureConnected or IsAlive is logged and rethrown, so a
                // caller probing liveness sees an exception rather than a false result.
                return ModuleConnection.IsAlive(UserId);
            }
            catch (Exception ex)
            {
                Trace.Error(ex);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
            }
        }

        /// <summary>
        /// Companyモジュールキーに紐付く装置のCompanyモジュールセットアップキーを取得します。
        /// </summary>
        /// <param name="ManufacturerID">製造業者ID</param>
        /// <returns>CompanyモジュールセットアップキーのArray</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] GetManufacturerSetupKeys(int ManufacturerID)
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                // The remote result is cast straight to string[] with no conversion step, and a
                // null result passes through as null.
                return (string[])ModuleConnection.GetManufacturerSetupKeys(UserId, ManufacturerID);
            }
            catch (Exception ex)
            {
                Trace.Error(ex);
                log4net.l.log.Error("Manufacturer Name:{0}", ex);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
            }
        }

        /// <summary>
        /// Companyモジュールセットアップキーに紐付くCompanyモジュールセットアップ情報を取得します。
        /// </summary>
        /// <param name="ManufacturerID">製造業者ID</param>
        /// <param name="Keys">CompanyモジュールセットアップキーのString配列</param>
        /// <returns>ManufacturerSetup配列</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ManufacturerSetup[] GetManufacturerSetup(int ManufacturerID, string[] Keys )
        {
            try 
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                EnsureConnected();

                // The server hands back ClientIF interface objects. They are copied into local
                // ManufacturerSetup values before returning, so callers never hold the remote
                // objects.
                Privevex.Noah.ClientIF.IManufacturerSetup[] returnSetup = (Privevex.Noah.ClientIF.IManufacturerSetup[])ModuleConnection.GetManufacturerSetup(UserId,
                                                                        ManufacturerID, Keys);

                return ConvertManufacturerSetups(returnSetup);

            }
            catch (Exception ex)
            {
                log4net.l.log.Error("ManufacturerID:{0}, Keys:{1}", ex);
                throw;
            }
            finally
			{
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
			}
        }

        /// <summary>
        /// Builds each local ManufacturerSetup through its constructor from ManufacturerId, Key and
        /// Setup. A null array gives null and an empty array gives an empty array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ManufacturerSetup[] ConvertManufacturerSetups(Privevex.Noah.ClientIF.IManufacturerSetup[] returnSetup)
        {

            if (returnSetup == null)
            {
                return null;
            }

            ManufacturerSetup[] boundSetup = new ManufacturerSetup[ returnSetup.Length ];
            for(int iLoop = 0; iLoop < returnSetup.Length; iLoop++)
            {
                boundSetup[iLoop] = new ManufacturerSetup(returnSetup[iLoop].ManufacturerId, returnSetup[iLoop].Key, returnSetup[iLoop].Setup);
            } 

            return boundSetup;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutManufacturerSetup(ManufacturerSetup [] SetupData)
        {
            try 
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                // A null array returns before EnsureConnected, so nothing is sent to the server.
                // An empty array is not caught here and still makes the put call with zero
                // entries.
                if (SetupData == null)
                {
                    return ;
                }

                EnsureConnected();

                // Each entry is first turned into a server-side object, and then one put sends
                // them all. Three entries therefore cost three create calls plus a single put.
                Privevex.Noah.ClientIF.IManufacturerSetup[] Data = CreateManufacturerSetups(SetupData);

                ModuleConnection.PutManufacturerSetup(UserId, Data);

            
            } 
            catch (Exception ex)
            {
                log4net.l.log.Error("API", ex);
                throw;
            }
            finally
			{
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
			}
        }

        /// <summary>
        /// Each local entry is mapped to a server-created IManufacturerSetup tied to UserId. Every
        /// element must be non-null, because its fields are read directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Privevex.Noah.ClientIF.IManufacturerSetup[] CreateManufacturerSetups
        (ManufacturerSetup[] SetupData)
        {

            if (SetupData == null)
            {
                return null;
            }

            Privevex.Noah.ClientIF.IManufacturerSetup[] rtnSetupData = new Privevex.Noah.ClientIF.IManufacturerSetup[ SetupData.Length ];

            for(int iLoop=0; iLoop < rtnSetupData.Length; iLoop++)
            {
                // A failure on entry k stops the loop, and the exception reaches
                // PutManufacturerSetup's catch before anything is put.
                rtnSetupData[iLoop] = (Privevex.Noah.ClientIF.IManufacturerSetup) ModuleConnection.CreateManufacturerSetup(UserId,
                        SetupData[iLoop].ManufacturerId, SetupData[iLoop].Key, SetupData[iLoop].Setup);
            }

            return rtnSetupData;
        }
        /// <summary>
        /// Deletion goes through the put path with one entry whose Setup is an empty byte array.
        /// For example, (7, key) becomes a single put of ManufacturerId 7, that key and zero bytes.
        /// This method has no tracing or try block of its own, so errors are logged only by
        /// PutManufacturerSetup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteManufacturerSetup(int ManufacturerID,string Key)
        {
            // 引数を元に配列を作成
            ManufacturerSetup[] param = new ManufacturerSetup[1];

            // The empty byte array is what separates this call from an ordinary put of the same
            // key.
            param[0] = new ManufacturerSetup(ManufacturerID, Key, new byte[] { });

            PutManufacturerSetup(param);
        }
        
        /// <summary>
        /// Public entry point for teardown. Dispose(true) runs first, and the remaining steps run
        /// only if it returns normally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                // API削除のタイミングで実行
                Dispose(true);
                // If Dispose(true) throws, this assignment, SuppressFinalize and the DomainUnload
                // unhook are all skipped.
                _throwOnConnectFailure = false;
                GC.SuppressFinalize(this);
                // Once disposed, unloading the app domain has nothing left to dispose.
                AppDomain.CurrentDomain.DomainUnload -= new EventHandler(ModuleAPI_DomainUnload);
            }
            catch (Exception ex)
            {
                Trace.Error(ex);
                throw;
            }
            finally
			{
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
			}
        }

        /// <summary>
        /// Ends the session once, guarded by _disposed, but _initialized is cleared and a full
        /// collection is forced on every call, including repeat calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Dispose(bool enabled)
        {
            try
            {
                if (Trace.IsDebugEnabled)
                {
                    Trace.Debug(EntryLogPrefix + "API");
                }

                // API削除のタイミングで実行
                _initialized = false;
                // A second call finds _disposed set and skips RemoveUser, the delegate clearing
                // and the trace. It still reaches GC.Collect.
                if (!_disposed)
                {
                    if (enabled)
                    {
                        // managed object
                        bool lockTaken = false;
                        object syncRoot = null;
                        try
                        {
                            // The lockTaken form of Enter lets finally release the lock only if it
                            // was really taken. Keeping syncRoot in a local means Exit uses the
                            // same object that was entered.
                            System.Threading.Monitor.Enter(syncRoot = SyncRoot, ref lockTaken);
                            // Only a connected instance tells the server to drop the user, so a
                            // never-connected instance skips straight to clearing delegates.
                            if (IsConnected)
                            {
                                try
                                {
                                    if (ModuleConnection != null)
                                    {
                                        ModuleConnection.RemoveUser(UserId, _userKey);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.Error(ex);
                                    throw;
                                }
                                finally
                                {
                                    // RemoteObjects_Dispose runs even when RemoveUser throws. The
                                    // rethrow then skips delegate clearing and the _disposed flag,
                                    // so a later Dispose call will try the teardown again.
                                    RemoteObjects_Dispose();
                                }
                            }

                            // Warning Delegate
                            if (m_launchInfo != null)
                            {
                                // Clears all three warning delegates on the launch info, so
                                // warnings raised after teardown no longer reach this instance's
                                // handlers.
                                m_launchInfo.m_Warning = null;
                                m_launchInfo.m_WarningEx = null;
                                m_launchInfo.m_WarningExEx = null; 
                            }
                        }
                        finally
                        {
                            // Ensure that the lock is released.
                            if (lockTaken)
                            {
                                System.Threading.Monitor.Exit(syncRoot);
                            }
                        }
                    }

                    // During process shutdown, the plain exit trace is swapped for a formatted
                    // one.
                    if (!Environment.HasShutdownStarted)
                    {
                        if (Trace.IsDebugEnabled)
                        {
                            Trace.Debug(ExitLogPrefix + "API");
                        }
                    }
                    else if (Trace.IsDebugEnabled)
                    {
                        Trace.DebugFormat("API", new object[0]);
                    }

                    // Set only after every step above has succeeded. An exception leaves it false.
                    _disposed = true;
                }

                // Forces a blocking generation-2 collection on every call. This runs even when the
                // instance was already disposed.
                GC.Collect(2, GCCollectionMode.Forced);
            }
            catch (Exception ex)
            {
                // Error logging is skipped once shutdown has started, but the exception is still
                // rethrown either way.
                if( !Environment.HasShutdownStarted )
				{
                	Trace.Error(ex);
				}
                throw;
            }
            finally
			{
                if ( !Environment.HasShutdownStarted && Trace.IsDebugEnabled)
                {
                    Trace.Debug(ExitLogPrefix + "API");
                }
			}
        }
    }
}
