/*
 * This part of ModuleAPI exposes the registered module, category and action-converter lists, lets
 * a caller swap the effective module for an alias from the same manufacturer, and forwards
 * patient-context and patient-lookup calls to the client layer. Module identity is held in three
 * shared fields: _connectedModuleId, _moduleAlias (0 meaning no alias) and _module, the resolved
 * Module object. GetModuleId chooses the alias when one is set and the connected ID otherwise, and
 * every forwarding method passes that ID to ApiClient or IClientCore. The alias setter reads
 * _module's manufacturer, so _module has to be resolved before an alias is assigned.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using NoahDataObjects;
using Privevex.Noah.ClientIF;
using log4net;

namespace Privevex.Noah.Modules
{
	/// <summary>
	/// NOAHのモジュールAPIクラスです。
	/// </summary>
	public sealed partial class ModuleAPI : MarshalByRefObject, IDisposable
	{
        /// <summary>
        /// 作成モジュールに別名モジュールを設定した場合、別名モジュールのIDを取得・設定します。
        /// </summary>
        public int ModuleAlias
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Every public member follows this pattern. Entry is logged before EnsureConnected,
                // so calls on a disposed object still leave a log line. Any exception is logged
                // and rethrown with a bare throw, which keeps its stack trace, and the exit log in
                // finally runs on both paths.
                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(20844)); }
                    EnsureConnected();
                    // Returns the stored field as is, so 0 means no alias is in effect.
                    return _moduleAlias;
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(20878)); }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(20912)); }
                    EnsureConnected();

                    // Zero clears the alias without any validation. SetModule is called with the
                    // unchanged connected ID only to resolve _module back to the connected module,
                    // because an earlier alias replaced _module.
                    if (value == 0)
                    {
                        this._moduleAlias = value;
                        SetModule(_connectedModuleId);
                        return;
                    }

                    // The two flags separate the failure cases so each gets its own message: an ID
                    // missing from Modules, and an ID found under a different manufacturer.
                    bool moduleExist = false;
                    bool aliasModuleExist = false;

                    // A linear scan that reads the Modules property, which logs and calls
                    // EnsureConnected on each read. The break stops at the first matching ID, so
                    // only that entry's manufacturer is compared.
                    foreach (Module m in this.Modules)
                    {
                        if (value == m.ModuleID)
                        {
                            moduleExist = true;
                            // The candidate must have the same manufacturer ID as the Module
                            // currently held in _module.
                            if (m.Manufacturer.ID == _module.Manufacturer.ID)
                            {
                                aliasModuleExist = true;
                            }
                            break;
                        }
                    }

                    if (!moduleExist)
                    {
                        throw new InvalidOperationException(AccessComponentMessages.GetString(20946));
                    }

                    if (!aliasModuleExist)
                    {
                        throw new InvalidOperationException(AccessComponentMessages.GetString(21004));
                    }

                    // Checked last, so a rejection here means the ID exists and its manufacturer
                    // matches.
                    if (!IsAliasAllowed(value))
                    {
                        throw new InvalidOperationException(AccessComponentMessages.GetString(21054));
                    }

                    // The alias is stored only after all three checks pass; a thrown exception
                    // leaves the previous alias and _module in place.
                    this._moduleAlias = value;
                    // Only the Module object is resolved for the alias; the module ID is kept, so
                    // clearing the alias returns to this module.
                    this._module = GetModule(_moduleAlias);
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21120)); }
                }
            }
        }

        /// <summary>
        /// Sets the connected ID and resolves its Module but leaves _moduleAlias alone, so if an
        /// alias is still set, GetModuleId keeps returning the alias.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetModule(int a)
        {
            this._connectedModuleId = a;
            this._module = GetModule(a);
        }

        /// <summary>
        /// Resolves the ID that all outgoing calls use. With connected ID 5 and alias 0 it returns
        /// 5. With alias 12 it returns 12.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetModuleId()
        {
            if (_moduleAlias == 0)
            {
                return _connectedModuleId;
            }
            else
            {
                return _moduleAlias;
            }
        }

        /// <summary>
        /// Returns the first Module in Modules whose ModuleID equals a, or null when none matches.
        /// Callers store the result straight into _module, so an unknown ID leaves _module null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Module GetModule(int a)
        {
            Module r = null;

            foreach (Module m in this.Modules)
            {
                if (a == m.ModuleID)
                {
                    r = m;
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// モジュールのカテゴリ定義を取得します。
        /// </summary>
        public ModuleCategories ModuleCategories
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21154)); }
                    EnsureConnected();
                    // The category definitions come from ModuleRegistration and are returned
                    // without copying or filtering here.
                    return ModuleRegistration.ModuleCategories;
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21198)); }
                }
            }
        }

        /// <summary>
        /// モジュールのリスト定義を取得します。
        /// </summary>
        public Modules Modules
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21242)); }
                    EnsureConnected();
                    // The alias setter and GetModule both scan this list to resolve module IDs.
                    return ModuleRegistration.Modules;
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21268)); }
                }
            }
        }

        /// <summary>
        /// アクションコンバータのリスト定義を取得します。
        /// </summary>
        public ActionConverters ActionConverters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21294)); }
                    EnsureConnected();
                    // Returned straight from ModuleRegistration, as with the other two list
                    // properties.
                    return ModuleRegistration.ActionConverters;
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    throw;
                }
                finally
                {
                    if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21338)); }
                }
            }
        }

		/// <summary>
		/// システムに登録されている指定IDから患者情報をモジュールにコピーします。
		/// システム設定で指定したメーカーとそれに対応する患者IDの取得設定を使用します。
		/// </summary>
        /// <param name="identification">登録検索基準の項目ID。システム管理のIDを利用する場合はempty。</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public void PutInfoByPatientID(string identification)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21382)); }
                EnsureConnected();
                // Sends the effective module ID, the current patient's ID, the manufacturer code
                // and the caller's identification string. The string is passed on unchanged; an
                // empty value selects the system-managed ID.
                ApiClient.UpdateModuleContext(ClientBase, GetModuleId(), CurrentPatient.ID, Manufacturer.Code, identification);
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21426)); }
            }
        }

		/// <summary>
		/// システムに登録されている指定IDの患者情報を削除します。
		/// システム設定で指定したメーカーとそれに対応する患者IDの取得設定を使用します。
		/// </summary>
        /// <param name="identification">登録検索基準の項目ID。システム管理のIDを利用する場合はempty。</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteInfoByPatientID(string identification)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21470)); }
                EnsureConnected();
                // Uses the same argument set as PutInfoByPatientID, but calls DeleteModuleContext.
                // The return inside try still runs the finally block's exit log.
                ApiClient.DeleteModuleContext(ClientBase, GetModuleId(), CurrentPatient.ID, Manufacturer.Code, identification);
                return;
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21520)); }
            }
        }

		/// <summary>
		/// NOAH-GUIを起動します。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool StartNoahGUI()
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21570)); }
                EnsureConnected();
                // The boolean comes straight from the client call for the effective module;
                // nothing here inspects it.
                return ApiClient.StartNoahGUI(ClientBase, GetModuleId());
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21602)); }
            }
        }

        /// <summary>
        /// 渡された情報から患者IDを設定します。
        /// </summary>
        /// <param name="patientInfo">登録検索基準の情報1から5を含む配列</param>
        /// <param name="patientId">対象患者</param>
        /// <returns>設定が行われたらtrue</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetPatientByInfo(int[] patientInfo, out int patientId)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21634)); }
                EnsureConnected();
                // ClientBase is cast to IClientCore; if it does not implement that interface, the
                // InvalidCastException is logged and rethrown like any other failure. patientId is
                // assigned by the client call on every path that returns.
                bool b = ((IClientCore)ClientBase).SetPatientIDByInfo(GetModuleId(), patientInfo, out patientId);
                if (b)
                {
                    // On success the cached CurrentPatient is set to null, so it no longer refers
                    // to the patient that was current before the call. On false it is left as it
                    // was.
                    CurrentPatient = null;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21674)); }
            }
        }

        /// <summary>
		/// 渡された情報から患者IDを取得します
		/// </summary>
        /// <param name="patientInfo">登録検索基準の情報1から5を含むint[]配列もしくはstring配列</param>
        /// <param name="patientIds">対象患者リスト</param>
		/// <returns>外部IDが１つ以上存在する場合はtrue</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetPatientIDsByInfo(object patientInfo, out int[] patientIds)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21714)); }
                EnsureConnected();
                // patientInfo is passed on as an object, whether an int array or a string array,
                // and the result and patientIds come from the client unchanged. A call with a
                // plain string argument binds to the string overload below at compile time,
                // because string is more specific than object.
                return ((IClientCore)ClientBase).GetPatientIDsByInfo(GetModuleId(), patientInfo, out patientIds);
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21770)); }
            }
        }

        /// <summary>
		/// 渡された情報から患者IDを取得します
		/// </summary>
        /// <param name="patientInfo">登録検索基準の情報</param>
        /// <param name="patientIds">対象患者リスト</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public void GetPatientIDsByInfo(string patientInfo, out int[] patientIds)
        {
            try
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(EntryLogPrefix + AccessComponentMessages.GetString(21826)); }
                // After the connection check, the string overload calls
                // GetPatientFromIdentification and adds the manufacturer code. It returns nothing,
                // so results come back only through patientIds.
                EnsureConnected();
                ((IClientCore)ClientBase).GetPatientFromIdentification(GetModuleId(), patientInfo, Manufacturer.Code, out patientIds);
            }
            catch (Exception e)
            {
                Trace.Error(e);
                throw;
            }
            finally
            {
                if (Trace.IsDebugEnabled) { Trace.Debug(ExitLogPrefix + AccessComponentMessages.GetString(21882)); }
            }
        }

        /// <summary>
        /// Builds a NoahDataObjects.PatientSetup array from the ClientIF one by copying ID,
        /// CreateDate, PatientId, ModuleId and Setup, keeping the same order and length; three
        /// inputs give three new objects. A null array gives null, an empty array gives an empty
        /// array, and a null element throws NullReferenceException when its fields are read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private NoahDataObjects.PatientSetup[] ConvertPatientSetup(ClientIF.PatientSetup[] oldPatientSetups)
        {
            if (oldPatientSetups == null)
            {
                return null;
            }
            NoahDataObjects.PatientSetup[] newPatientSetups = new NoahDataObjects.PatientSetup[oldPatientSetups.Length];

            for (int i = 0; i < oldPatientSetups.Length; i++)
            {
                newPatientSetups[i] = new NoahDataObjects.PatientSetup
                {
                    ID = oldPatientSetups[i].ID,
                    CreateDate = oldPatientSetups[i].CreateDate,
                    PatientId = oldPatientSetups[i].PatientId,
                    ModuleId = oldPatientSetups[i].ModuleId,
                    Setup = oldPatientSetups[i].Setup
                };
            }
            return newPatientSetups;
        }
	}
}
