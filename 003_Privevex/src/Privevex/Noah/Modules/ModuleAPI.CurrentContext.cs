/*
 * Exposes the connection's current context as read-only properties of the module API: patient,
 * session, user, language, region, manufacturer and an edit-old-actions flag. It also holds a
 * private check on module alias replacement. Every public getter follows one pattern: a debug
 * entry log, EnsureConnected, the lookup, an error log and rethrow on failure, and a debug exit
 * log in finally. Patient and user are fetched from ModuleConnection by UserId once and cached in
 * m_patient and _user until a private setter replaces them, and CurrentSession reads through the
 * cached patient. Manufacturer takes an id from GetModuleId and searches the same
 * ModuleRegistration list that Manufacturers returns.
 */
namespace Privevex.Noah.Modules
{
    using System.Linq;
    using CommonUtil;

    /// <summary>
    /// Public usable module API
    /// </summary>
    public sealed partial class ModuleAPI : System.MarshalByRefObject, System.IDisposable
    {
        /// <summary>
        /// Current set Patient
        /// </summary>
        public Patient CurrentPatient
        {
            // NoInlining keeps this accessor as its own method rather than folded into its
            // callers; every accessor here carries it.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // The IsDebugEnabled guard skips building the concatenated message when debug
                    // logging is off.
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(19868));
                    }
                    // The connection check comes before the cache is read, so even a cached
                    // patient is not returned when EnsureConnected throws.
                    EnsureConnected();
                    // m_SyncLock is shared with the private setter, so the null check, the fetch
                    // and the assignment happen as one step that a concurrent set cannot split.
                    lock (m_SyncLock)
                    {
                        // Lazy load happens only when nothing is cached and the connection reports
                        // a patient for UserId; the connection is queried here and again on the
                        // next line.
                        if (m_patient == null && ModuleConnection.CurrentPatient(UserId) != null)
                        {
                            // Wraps the connection's object, cast to IPatient, in the
                            // module-facing Patient type; later reads return this same instance
                            // until the setter replaces it.
                            m_patient = new Patient((Privevex.Noah.ClientIF.IPatient)ModuleConnection.CurrentPatient(UserId));
                            if (Trace.IsInfoEnabled)
                            {
                                Trace.InfoFormat(Translation.MapString(19908), m_patient.ID);
                                Trace.InfoFormat(Translation.MapString(19942), m_patient.PatientId);
                                Trace.InfoFormat(Translation.MapString(19984), m_patient.Sessions);
                                Trace.InfoFormat(Translation.MapString(20032), m_patient.CurrentSession);
                                Trace.InfoFormat(Translation.MapString(20082), m_patient.Id);
                            }
                        }
                        // Null when nothing is cached and the connection has no current patient;
                        // returning inside the lock still releases it.
                        return m_patient;
                    }
                }
                catch (System.Exception exception)
                {
                    // After logging, a bare throw rethrows the same exception with its original
                    // stack trace, so callers see the real failure.
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    // finally runs on both the return and the exception path, so the exit line is
                    // logged either way.
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20128));
                    }
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                // Same lock as the getter, so a write cannot land midway through a lazy load;
                // setting null makes the next read fetch again from ModuleConnection.
                lock (m_SyncLock)
                {
                    m_patient = value;
                }
            }
        }

        /// <summary>
        /// Current set Session
        /// </summary>
        public Session CurrentSession
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20168));
                    }
                    EnsureConnected();
                    // Each CurrentPatient read runs the full getter, including EnsureConnected,
                    // logging and the lock, and it is read twice here.
                    if (CurrentPatient == null)
                    {
                        // No patient means no session, reported as null rather than an exception.
                        return null;
                    }

                    // The session comes from the Patient instance cached by CurrentPatient, not
                    // from a separate query.
                    return CurrentPatient.CurrentSession;
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20208));
                    }
                }
            }
        }

        /// <summary>
        /// Current set User
        /// </summary>
        public User CurrentUser
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20248));
                    }
                    EnsureConnected();
                    // Same lazy pattern as CurrentPatient, but the check and assignment are done
                    // without taking m_SyncLock.
                    if (_user == null && ModuleConnection.CurrentUser(UserId) != null)
                    {
                        // The connection's object is cast to IUser and cached in _user for later
                        // reads.
                        _user = new User((Privevex.Noah.ClientIF.IUser)ModuleConnection.CurrentUser(UserId));
                        if (Trace.IsInfoEnabled)
                        {
                            Trace.InfoFormat(Translation.MapString(20282), _user.Id);
                            Trace.InfoFormat(Translation.MapString(20322), _user.Id);
                        }
                    }
                    // Null when no user is cached and the connection reports none.
                    return _user;
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20354));
                    }
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                // Setting null clears the cache so the next CurrentUser read fetches again.
                _user = value;
            }
        }

        /// <summary>
        /// This option allows editing old scans, episodes, etc.
        /// </summary>
        public bool EditOldActionsAllowed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20388));
                    }
                    EnsureConnected();
                    // Read from the ClientConnection singleton rather than ModuleConnection, so
                    // the value is not keyed by UserId.
                    return ClientConnection.Instance.EditOldActions;
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20442));
                    }
                }
            }
        }

        /// <summary>
        /// Currently not in use, for future eTONA support
        /// </summary>
        public bool eTONAInstalled
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20496));
                    }
                    EnsureConnected();
                    // Always false; EnsureConnected still runs first, so an exception it raises
                    // reaches the caller instead of false.
                    return false;
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20536));
                    }
                }
            }
        }

        /// <summary>
        /// Current set Language id.
        /// </summary>
        public int LanguageId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20576));
                    }
                    EnsureConnected();
                    // Not cached: every read asks ModuleConnection for this UserId's language id.
                    return ModuleConnection.LanguageId(UserId);
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20608));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current set Region.
        /// </summary>
        public int RegionId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20640));
                    }
                    EnsureConnected();
                    // Not cached: every read asks ModuleConnection for this UserId's region id.
                    return ModuleConnection.RegionId(UserId);
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20668));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the currently selected manufacturer
        /// </summary>
        public Manufacturer Manufacturer
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20696));
                    }
                    EnsureConnected();
                    // Shift binds tighter than &, so this is (moduleId >> 16) & 0xFFFF, the upper
                    // 16 bits; a module id of 0x00070003 gives 7. The mask also clears bits that
                    // sign extension brings in from a negative id.
                    int manufacturerId = GetModuleId() >> 16 & 0xFFFF;
                    // Linear scan in which the first manufacturer with a matching ID wins, so a
                    // later entry with the same ID is never returned.
                    foreach (Manufacturer manufacturer in ModuleRegistration.Manufacturers)
                    {
                        if (manufacturer.ID == manufacturerId)
                        {
                            return manufacturer;
                        }
                    }

                    // An id with no matching manufacturer gives null rather than an exception.
                    return null;
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20732));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of currently used manufacturers
        /// </summary>
        public Manufacturers Manufacturers
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(EntryLogPrefix + Translation.MapString(20768));
                    }
                    EnsureConnected();
                    // This returns the same collection that the Manufacturer getter scans.
                    return ModuleRegistration.Manufacturers;
                }
                catch (System.Exception exception)
                {
                    Trace.Error(exception);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled)
                    {
                        Trace.Debug(ExitLogPrefix + Translation.MapString(20806));
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the requested module alias may replace the current manufacturer module.
        /// </summary>
        /// <param name="requestedAliasId">Id of the requested module alias.</param>
        /// <returns>True, if the alias may replace the current manufacturer module.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CanReplaceManufacturer(int requestedAliasId)
        {
            // AliasMatch carries the requested alias id, this API and the instance id into the two
            // predicate methods passed to Find and Any below.
            AliasMatch context = new AliasMatch();
            context.requestedAliasId = requestedAliasId;
            context.api = this;
            context.instanceId = UserId;
            // The alias list is fetched from the Noah client on every call, keyed by the instance
            // id taken from UserId.
            System.Collections.Generic.List<Privevex.Noah.ClientIF.IModuleAlias> aliases = ClientConnection.Instance.GetNoahClient().GetModuleAliases(context.instanceId);
            if (aliases == null)
            {
                // A null alias list means no replacement is allowed.
                return false;
            }

            // List.Find returns the first alias for which IsRequestedAlias returns true, or null
            // when none does.
            Privevex.Noah.ClientIF.IModuleAlias alias = aliases.Find(context.IsRequestedAlias);
            // A missing alias or a null replacement-id list gives false; CanReplaceManModIds is
            // called again below for the actual check.
            if (alias == null || alias.CanReplaceManModIds(context.instanceId) == null)
            {
                return false;
            }

            // Enumerable.Any stops at the first id that IsCurrentModule accepts; an empty id list
            // gives false.
            return System.Linq.Enumerable.Any(alias.CanReplaceManModIds(context.instanceId), context.IsCurrentModule);
        }
    }
}
