/*
 * Wraps one framework action (IAction) and caches its fields. Each property getter fetches its
 * value from the framework once, records its key in loadedProperties, and then serves the cached
 * field until RemoveLoadedFlag or ClearLoadedFlags drops the key. Setters and the data setters
 * first pass CanSave, which throws when the change is not allowed. When the action has a parent
 * collection, they write through SaveOnServer and then update the cache; an action without a
 * parent only changes its cache. Update merges several changed properties into one server write by
 * raising isUpdating, so that the setters' own SaveOnServer calls return early, and it restores
 * the cached fields if anything throws. ConvertData and ValidateData hand the public data to the
 * framework or client core for format conversion and checking.
 */
namespace Privevex.Noah.Modules
{
	using Privevex.Noah.ClientIF;
	using log4net;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// Defines the action object.
	/// </summary>
	public sealed partial class Action : NoahObjectBase, IChain, IComparable<Action>
	{
		#region Private Members

        /// <summary>
        /// Taken by RemoveLoadedFlag, ClearLoadedFlags and the copy-and-load step of ConvertData.
        /// It is per instance, so each action locks on its own object.
        /// </summary>
        private object ActionLock = new Object();
        
        /// <summary>
        /// A single logger is shared by all instances and named after the declaring type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// While true, SaveOnServer returns without writing, so setters called inside Update only
		/// validate and change the cache. Update clears it before its one combined write and again
		/// in its finally block.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Set only on actions built by GetArchivedActions. CanSave throws for them, so no setter
		/// or data setter can change an archived action.
		/// </summary>
		private bool isAnArchivedAction;
		/// <summary>
		/// The fields below back the lazily loaded properties. A field holds a valid value only
		/// while its key is present in loadedProperties.
		/// </summary>
		private DateTime actionGroup;
		private DateTime createDate;
		private DateTime lastModifiedDate;
		private string description;
		private short deviceType;
		private bool hidden;
		private int moduleId;
		/// <summary>
		/// Null until it is loaded or set. The DataType getter returns this object itself when
		/// there is no parent, and a copy when there is one.
		/// </summary>
		private DataType dataType;
		/// <summary>
		/// Filled on the first Module get by matching moduleId against the environment's modules.
		/// </summary>
		private Module module;
		/// <summary>
		/// Null means the action is disconnected: CanSave returns true at once and setters only
		/// change the cache.
		/// </summary>
		private Actions parent;
		private byte[] privateData;
		private byte[] publicData;
		private int[] referencedActionIds;
		private string userInitials;
		/// <summary>
		/// Every load and write goes through this object. When it is null, getters fall back to
		/// MinValue, null, 0 or false, and SaveOnServer throws.
		/// </summary>
		private readonly IAction framework;
        /// <summary>
        /// Keys are property names such as "DescriptionString" or "PublicDataBase64". Only the
        /// presence of a key matters, not its bool. Update reads another action's dictionary the
        /// same way to learn which values that action actually holds.
        /// </summary>
        private readonly Dictionary<string, bool> loadedProperties;
		#endregion

        /// <summary>
        /// Loads all cached properties of this action from the framework.
        /// </summary>
        private void LoadFromFramework()
        {
            // These locals receive values from Retrieve by ref. Of them, id and the three data
            // type parts are used afterwards.
            int id = 0;
            int unusedNumber1 = 0;
            int unusedNumber2 = 0;
            bool unusedFlag = false;
            short dataTypeCode = 0;
            short dataFormat = 0;
            short dataFormatExt = 0;

            // One Retrieve call fills the date, initials, moduleId, description, deviceType,
            // hidden and actionGroup fields directly by ref, in place of the separate per-property
            // framework calls the getters make.
            this.framework.Retrieve(Internals.ContextProvider.GetContext().InstanceId, ref id, ref this.createDate, ref this.lastModifiedDate,
                ref unusedNumber1, ref unusedNumber2, ref this.userInitials, ref this.moduleId, ref this.description, ref this.deviceType,
                ref dataTypeCode, ref dataFormat, ref dataFormatExt, ref unusedFlag, ref this.hidden, ref this.actionGroup);

            // An existing dataType object is kept. The retrieved code and formats only fill it
            // when none is cached yet.
            if (this.dataType == null)
            {
                DataType loadedDataType = new DataType();
                loadedDataType.Code = dataTypeCode;
                loadedDataType.Format = dataFormat;
                loadedDataType.FormatExt = dataFormatExt;
                this.dataType = loadedDataType;
            }

            // The Id is taken from the framework as well, which is why ConvertData resets it to 0
            // after this call.
            this.Id = id;
            // Marks each field filled by Retrieve as loaded, so their getters no longer call the
            // framework. Public data, private data and referenced ids are not part of Retrieve and
            // keep their current flags.
            this.loadedProperties["CreateDate"] = true;
            this.loadedProperties["LastModifiedDate"] = true;
            this.loadedProperties["UserInitials"] = true;
            this.loadedProperties["ModuleId"] = true;
            this.loadedProperties["DescriptionString"] = true;
            this.loadedProperties["DeviceType"] = true;
            this.loadedProperties["DataType"] = true;
            this.loadedProperties["Hidden"] = true;
            this.loadedProperties["ActionGroup"] = true;
        }

        /// <summary>
        /// Checks if two arrays differ in length or content.
        /// </summary>
        private static bool ArraysDiffer<T>(T[] first, T[] second)
        {
            // Two null arrays count as equal.
            if (first == null && second == null)
            {
                return false;
            }
            // Exactly one null counts as a difference, so null compared with an empty array
            // differs.
            if (first == null || second == null)
            {
                return true;
            }
            if (first.Length != second.Length)
            {
                return true;
            }
            // Compares element by element with the default comparer and stops at the first
            // mismatch. For example, [1,2,3] and [1,2,4] differ at index 2.
            for (int i = 0; i < first.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(first[i], second[i]))
                {
                    return true;
                }
            }
            return false;
        }

	    /// <summary>
	    /// Copies into this action only those properties that item has loaded and that differ, then
	    /// writes all of them in one SaveOnServer call, or only keeps them when this action has no
	    /// parent. An item with no flag dictionary is ignored without error.
	    /// </summary>
	    public void Update(Action item)
	    {
            // Holds the names of the properties changed so far. The catch block uses it to decide
            // which cached fields to restore.
            List<string> rolbackpropertys;
            string oldDescription;
            byte[] oldPublic;
            byte[] oldPrivate;
            int[] oldIds;
            DateTime oldActionGroup;
            short oldDeviceType;
            DataType oldDataType;
            bool oldHidden;
            // New values start as null and are set only for changed properties. A null tells the
            // framework to leave that field untouched.
            string newDesc = null;
            byte[] newPublic = null;
            byte[] newPrivate = null;
            int[] newIds = null;
            DateTime? newActionGroup = null;
            short? newDeviceType = null;
            short? newDataCode = null;
            short? newDataFormat = null;
            short? newDataFormatExt = null;
            bool? newHidden = null;
            bool flagValue;

            if (item.loadedProperties == null)
            {
                return;
            }

            rolbackpropertys = new List<string>();
            // Snapshot of the cached fields before any setter runs. dataType is copied because its
            // parts are overwritten in place further down.
            oldDescription = this.description;
            oldPublic = this.publicData != null ? (byte[])this.publicData.Clone() : null;
            oldPrivate = this.privateData != null ? (byte[])this.privateData.Clone() : null;
            oldIds = this.referencedActionIds != null ? (int[])this.referencedActionIds.Clone() : null;
            oldActionGroup = this.actionGroup;
            oldDeviceType = this.deviceType;
            oldDataType = this.dataType == null ? null : this.dataType.Copy();
            oldHidden = this.hidden;

            try
            {
                // From here until it is cleared, every setter's SaveOnServer call returns at once,
                // so nothing reaches the server before the combined write.
                this.isUpdating = true;

                //update cached properties
                if (this.description != item.description && item.loadedProperties.TryGetValue("DescriptionString", out flagValue))
                {
                    // A property is taken only when it differs and item has its key loaded, so a
                    // value that item never fetched, still at its default, cannot overwrite this
                    // action. The setter still runs CanSave and the 1 to 64 character check, and
                    // either can throw into the catch below.
                    this.Description = item.description;
                    newDesc = this.description;
                    rolbackpropertys.Add("DescriptionString");
                }
                // Arrays are compared by content rather than by reference, so an equal copy of the
                // same bytes is not treated as a change.
                if (ArraysDiffer<byte>(this.publicData, item.publicData) && item.loadedProperties.TryGetValue("PublicDataBase64", out flagValue))
                {
                    // SetPublicData clones the array and checks it against MaxBigBlobSize. With a
                    // parent, a null item.publicData becomes an empty array in the cache.
                    this.SetPublicData(item.publicData);
                    newPublic = this.publicData;
                    rolbackpropertys.Add("PublicDataBase64");
                }
                if (ArraysDiffer<byte>(this.privateData, item.privateData) && item.loadedProperties.TryGetValue("PrivateDataBase64", out flagValue))
                {
                    this.SetPrivateData(item.privateData);
                    newPrivate = this.privateData;
                    rolbackpropertys.Add("PrivateDataBase64");
                }
                // With a parent, the ReferencedActions setter checks that any newly added id
                // belongs to an action of the patient before caching the array.
                if (ArraysDiffer<int>(this.referencedActionIds, item.referencedActionIds) && item.loadedProperties.TryGetValue("ReferencedActionIDs", out flagValue))
                {
                    this.ReferencedActions = item.referencedActionIds;
                    newIds = this.referencedActionIds;
                    rolbackpropertys.Add("ReferencedActionIDs");
                }
                if (this.actionGroup != item.actionGroup && item.loadedProperties.TryGetValue("ActionGroup", out flagValue))
                {
                    // The ActionGroup setter runs CanSave. Its own server write is skipped here
                    // because isUpdating is set.
                    this.ActionGroup = item.actionGroup;
                    newActionGroup = item.actionGroup;
                    rolbackpropertys.Add("ActionGroup");
                }
                if (this.deviceType != item.deviceType && item.loadedProperties.TryGetValue("DeviceType", out flagValue))
                {
                    this.DeviceType = item.deviceType;
                    newDeviceType = item.deviceType;
                    rolbackpropertys.Add("DeviceType");
                }

                // Same instance means nothing to compare. The three parts are written straight
                // into the existing dataType object rather than through the DataType setter, so
                // the setter's IsValid check does not run for them; its CanSave check runs here.
                // Each changed part is sent as its own nullable value.
                if (!object.ReferenceEquals(this.dataType, item.dataType) && item.loadedProperties.TryGetValue("DataType", out flagValue)
                    && item.dataType != null)
                {
                    // CanSave runs here because the parts below are written directly into the
                    // cached object. It throws rather than returning when the change is not
                    // allowed.
                    CanSave();
                    // Each part is compared on its own. For example, going from code 1 format 500
                    // to code 1 format 501 sets only newDataFormat to 501 and leaves newDataCode
                    // null.
                    if (this.dataType.Code != item.dataType.Code)
                    {
                        newDataCode = item.dataType.Code;
                        this.dataType.Code = newDataCode.Value;
                        rolbackpropertys.Add("DataCode");
                    }
                    if (this.dataType.Format != item.dataType.Format)
                    {
                        newDataFormat = item.dataType.Format;
                        this.dataType.Format = newDataFormat.Value;
                        rolbackpropertys.Add("DataFormat");
                    }
                    if (this.dataType.FormatExt != item.dataType.FormatExt)
                    {
                        newDataFormatExt = item.dataType.FormatExt;
                        this.dataType.FormatExt = newDataFormatExt.Value;
                        rolbackpropertys.Add("DataFormatExt");
                    }
                }

                if (this.hidden != item.hidden && item.loadedProperties.TryGetValue("Hidden", out flagValue))
                {
                    this.Hidden = item.hidden;
                    newHidden = this.hidden;
                    rolbackpropertys.Add("Hidden");
                }

                // Having nothing to change counts as a failure. The exception passes through the
                // catch, which logs it and, with no recorded names, restores nothing before
                // rethrowing.
                if (rolbackpropertys.Count == 0)
                {
                    throw new InvalidOperationException("No properties were changed on updating action.");
                }
                // Must be cleared before SaveOnServer, which returns early while the flag is set.
                this.isUpdating = false;
                // Unchanged values are passed as null, the same way the single-property setters
                // pass null for every property they do not set. moduleId is always passed. A
                // parentless action only caches them, as its setters do.
                if (this.Parent != null)
                {
                    this.SaveOnServer(newDesc, newDeviceType, this.moduleId, newPublic,
                        newPrivate, newIds, newDataCode, newDataFormat, newDataFormatExt, newHidden, newActionGroup);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then the cache is restored. The framework is not called
                // again here, so if SaveOnServer fails, only the cached fields are rolled back.
                logger.Error(ex);

                //rollback properties in cache
                if (rolbackpropertys.Contains("DescriptionString"))
                {
                    this.description = oldDescription;
                }
                if (rolbackpropertys.Contains("PublicDataBase64"))
                {
                    this.publicData = oldPublic;
                }
                if (rolbackpropertys.Contains("PrivateDataBase64"))
                {
                    this.privateData = oldPrivate;
                }
                if (rolbackpropertys.Contains("ReferencedActionIDs"))
                {
                    this.referencedActionIds = oldIds;
                }
                if (rolbackpropertys.Contains("ActionGroup"))
                {
                    this.actionGroup = oldActionGroup;
                }
                if (rolbackpropertys.Contains("DeviceType"))
                {
                    this.deviceType = oldDeviceType;
                }
                if (rolbackpropertys.Contains("DataCode"))
                {
                    // Code, format and extension share one snapshot, so a change to any one of
                    // them restores the whole old dataType object.
                    this.dataType = oldDataType;
                }
                if (rolbackpropertys.Contains("DataFormat") || rolbackpropertys.Contains("DataFormatExt"))
                {
                    this.dataType = oldDataType;
                }
                if (rolbackpropertys.Contains("Hidden"))
                {
                    this.hidden = oldHidden;
                }
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
            finally
            {
                // Runs on every exit path, including a throw from a setter before the flag was
                // cleared above.
                this.isUpdating = false;
            }
	    }

        public int GetArchivedActionsCount()
		{
			if (this.Id == 0)
			{
				//action is not in database
				return 0;
			}

			if (this.framework == null)
			{
				//action is not connected to framework
				return 0;
			}

            ModuleContext context = Internals.ContextProvider.GetContext();
            // The count comes from the client core by this action's Id rather than from the
            // wrapped framework object. The trailing false is passed on unchanged.
            return ((IClientCore)context.GetClientCore()).GetArchivedActionsCount(context.InstanceId, this.Id, false);
		}

        public ReadOnlyCollection<Action> GetArchivedActions()
        {
            if (this.Id == 0)
            {
                //action is not in database
                return null;
            }

            ModuleContext context = Internals.ContextProvider.GetContext();
            // The archived versions come from the client core, looked up by this action's Id.
            List<IAction> innerActions = ((IClientCore)context.GetClientCore()).GetArchivedActions(context.InstanceId, this.Id);
            if (innerActions != null)
            {
                List<Action> actionsList = new List<Action>();
                foreach (IAction innerAction in innerActions)
                {
                    // Each one is wrapped with a null parent and flagged as archived, so any
                    // setter throws in CanSave. Getters still load lazily through the wrapped
                    // object.
                    actionsList.Add(new Action(innerAction, (Actions)null)
                    { isAnArchivedAction = true });
                }

                // The list is read-only. The method returns null when Id is 0 or the core returned
                // null, and an empty list when the core found nothing.
                return actionsList.AsReadOnly();
            }
            return null;
        }

        /// <summary>
        /// A null argument leaves that field unchanged on the server. Every caller in this class
        /// passes this.moduleId.
        /// </summary>
        internal void SaveOnServer(string description, short? deviceType, int? moduleId, byte[] publicData, byte[] privateData, int[] actionIds, short? dataTypeCode, short? dataFormatStd, short? dataFormatExt, bool? hidden, DateTime? actionGroup)
        {
            if (this.isUpdating)
            {
                //return if update is called from internal call
                return;
            }
            if (this.framework == null)
            {
                logger.Error("Framework was not initialized!");
                throw new InvalidOperationException("Framework was not initialized!");
            }
            // Sends all fields in one framework Update call, using the current context's
            // InstanceId.
            this.framework.Update(Internals.ContextProvider.GetContext().InstanceId, description, deviceType,
                moduleId, publicData, privateData, actionIds, dataTypeCode, dataFormatStd, dataFormatExt, hidden, actionGroup);

            // After the write, LastModifiedDate is read back from the framework. The internal
            // setter marks it as loaded, so the getter does not fetch it again.
            this.LastModifiedDate = this.framework.LastModifiedDate(Internals.ContextProvider.GetContext().InstanceId);
        }

        #region Public Properties

        /// <summary>
        /// Forwards to the base Id. The internal setter lets LoadFromFramework and ConvertData
        /// change it.
        /// </summary>
        public int Id
        {
            get
            {
                return base.Id;
            }
            internal set
            {
                base.Id = value;
            }
        }
        public Action Copy()
        {
            // Built by the copy constructor, taking this action as its source.
            Action action = new Action(this);
            return action;
        }
        /// <summary>
        /// Returns a new action and never changes this one. When the format already equals
        /// convertToFormat, it returns a plain copy. When the conversion result is null, it returns
        /// null.
        /// </summary>
        public Action ConvertData(short convertToFormat)
        {
            Action result;
            try
            {
                if (logger.IsDebugEnabled)
                {
                    // This line reads this.dataType directly, so the data type must already be
                    // cached when debug logging is on.
                    logger.DebugFormat("Copy and convert data for action id {0} with incoming data code {1} and format {2} to {3}", this.Id, this.dataType.Code, this.dataType.Format, convertToFormat);
                }
                // This unconverted copy becomes the result when the formats already match.
                Action action = new Action(this);
                if (this.dataType.Format != convertToFormat)
                {
                    // Without a parent, the conversion goes through the client core and uses the
                    // cached publicData field as its input. With a parent, it goes through the
                    // wrapped framework action, which converts its own stored data.
                    if (this.Parent == null)
                    {
                        ModuleContext context = Internals.ContextProvider.GetContext();
                        if (context == null || context.GetClientCore() == null)
                        {
                            // A disconnected action cannot convert without a current context and
                            // client core.
                            throw new InvalidOperationException("No noah context and no noah environment set");
                        }
                        //convert data of disconnected action
                        byte[] convertedData = (byte[])((IClientCore)context.GetClientCore()).ConvertPublicData(
                                    context.InstanceId,
                                        this.dataType.Code,
                                        this.dataType.Format,
                                        convertToFormat,
                                        this.publicData);
                        if (convertedData == null)
                        {
                            action = null;
                        }
                        else
                        {
                            // The copy gets the converted bytes and a fresh DataType that keeps
                            // the code and takes the target format. FormatExt keeps whatever value
                            // a new DataType starts with.
                            Action convertedAction = new Action(this);
                            convertedAction.publicData = convertedData;
                            DataType convertedType = new DataType();
                            convertedType.Code = this.dataType.Code;
                            convertedType.Format = convertToFormat;
                            // Assigned through the DataType setter, so that setter's CanSave check
                            // and its save or validation rules apply to the copy.
                            convertedAction.DataType = convertedType;
                            action = convertedAction;
                        }
                    }
                    else
                    {
                        byte[] convertedData = (byte[])this.framework.ConvertData(
                                Internals.ContextProvider.GetContext().InstanceId,
                                    convertToFormat);
                        if (convertedData != null)
                        {
                            // The copy is created and loaded while this action's lock is held.
                            lock (this.ActionLock)
                            {
                                action = new Action(this);
                                // Fills the copy's fields from the framework in one Retrieve call
                                // and marks them as loaded.
                                action.LoadFromFramework();
                                // Resetting Id to 0 makes the converted copy stop carrying the
                                // stored action's id. GetArchivedActions and
                                // GetArchivedActionsCount treat an Id of 0 as not stored.
                                action.Id = 0;
                                // SetPublicData clones the converted bytes and checks them against
                                // MaxBigBlobSize.
                                action.SetPublicData(convertedData);
                                DataType convertedType = new DataType();
                                convertedType.Code = this.dataType.Code;
                                convertedType.Format = convertToFormat;
                                action.DataType = convertedType;
                            }
                        }
                        else
                        {
                            action = null;
                        }
                    }
                }
                result = action;
            }
            catch (Exception ex)
            {
                // Any failure, including a null data type or a missing context, is logged and
                // rethrown unchanged.
                logger.Error(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Validates the public data of this action against its data type.
        /// </summary>
        public void ValidateData()
        {
            try
            {
                string errorText = string.Empty;
                bool isValid;

                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat(ProtectedText.Strings.Get(1584), this.Id, this.dataType.Code, this.dataType.Format);
                }

                ModuleContext context = Internals.ContextProvider.GetContext();
                // Validation needs a current context with a client core; otherwise an
                // InvalidOperationException is thrown.
                if (context == null || context.GetClientCore() == null)
                {
                    throw new InvalidOperationException(ProtectedText.Strings.Get(1684));
                }

                isValid = false;
                // Format 500 with code 1 goes to the audiogram validator, the rest to the format
                // validator. Both load the data through GetPublicData first.
                if (this.DataType.Format == 500 && this.DataType.Code == 1)
                {
                    // The return value is not kept. The call loads publicData into the cache if it
                    // is not loaded yet, and the validator then reads that field.
                    this.GetPublicData();
                    isValid = ((IClientCore)context.GetClientCore()).ValidateXMLAudiogramFormat(context.InstanceId, this.publicData, ref errorText);
                }
                else
                {
                    this.GetPublicData();
                    isValid = ((IClientCore)context.GetClientCore()).ValidateXMLFormatAction(context.InstanceId, this.publicData, this.DataType.Code, this.DataType.Format, ref errorText);
                }

                if (!isValid)
                {
                    // A false result from either validator becomes a FormatException. Exceptions
                    // thrown by the validators pass through the catch as well.
                    throw new FormatException(ProtectedText.Strings.Get(1826));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets or sets the action group.
        /// </summary>
        /// <value>The action group.</value>
        public DateTime ActionGroup
        {
            get
            {
                // Loaded once. Without a framework the value is DateTime.MinValue.
                if (this.loadedProperties.ContainsKey("ActionGroup") == false)
                {
                    this.actionGroup = (this.framework != null) ? this.framework.ActionGroup(Internals.ContextProvider.GetContext().InstanceId) : DateTime.MinValue;
                    this.loadedProperties["ActionGroup"] = true;
                }

                return this.actionGroup;
            }
            set
            {
                // CanSave throws when the change is not allowed, for example on an archived
                // action.
                if (CanSave() == false)
                {
                    return;
                }

                // The server is written first and the cache second, so a failed write leaves the
                // cached value unchanged. The other setters follow the same order.
                if (this.Parent != null)
                {
                    //save on server
                    this.SaveOnServer(null, null, this.moduleId, null, null, null, null, null, null, null, value);
                }
                //set in cache
                this.actionGroup = value;
                this.loadedProperties["ActionGroup"] = true;
            }
        }
        /// <summary>
        /// Gets the create date.
        /// </summary>
        /// <value>The create date.</value>
        public DateTime CreateDate
        {
            get
            {
                if (this.loadedProperties.ContainsKey("CreateDate") == false)
                {
                    // Loaded once. Without a framework the value is DateTime.MinValue.
                    this.createDate = (this.framework != null) ? this.framework.CreateDate(Internals.ContextProvider.GetContext().InstanceId) : DateTime.MinValue;
                    this.loadedProperties["CreateDate"] = true;
                }

                return this.createDate;
            }
            internal set
            {
                // Changes only the cache. No server write is made for the create date.
                this.createDate = value;

                //set flag for caching
                this.loadedProperties["CreateDate"] = true;
            }
        }
        /// <summary>
        /// Gets or sets the [data type].
        /// </summary>
        /// <value>The [data type].</value>
        public DataType DataType
        {
            get
            {
                // Without a parent, the cached object itself is returned, possibly null, and
                // nothing is loaded. Changes made by the caller then reach the cache directly.
                if (this.parent == null)
                {
                    return this.dataType;
                }
                if (this.loadedProperties.ContainsKey("DataType") == false)
                {
                    if (this.framework != null)
                    {
                        //load datatype class from db!
                        int instanceId = Internals.ContextProvider.GetContext().InstanceId;
                        // Built from three separate framework calls for code, standard format and
                        // extended format.
                        DataType loadedDataType = new DataType(
                                this.framework.DataTypeCode(instanceId),
                                this.framework.DataFmtStd(instanceId),
                                this.framework.DataFmtExt(instanceId));
                        this.dataType = loadedDataType;
                        this.loadedProperties["DataType"] = true;
                    }
                    else if (this.dataType == null)
                    {
                        // With neither a framework nor a cached value, a default DataType is used,
                        // so the copy below has an object to work from.
                        this.dataType = new DataType();
                    }
                }

                //return dataype copy
                return (DataType)this.dataType.Copy();
            }
            set
            {
                short? newCode;
                short? newFormat;
                short? newFormatExt;

                if (CanSave() == false)
                {
                    return;
                }

                if (this.Parent == null)
                {
                    // Without a parent, the value is checked by IsValid and then stored as the
                    // caller's own object, without a copy.
                    if (!value.IsValid())
                    {
                        logger.Error(ProtectedText.Strings.Get(2114));
                        throw new InvalidOperationException(ProtectedText.Strings.Get(2202));
                    }
                    this.dataType = value;
                    this.loadedProperties["DataType"] = true;
                    return;
                }

                // Only the parts that differ are sent. Changing just the format from 500 to 501
                // sends null, 501, null. When nothing differs, SaveOnServer is still called with
                // all three parts null.
                if (this.dataType.Code != value.Code)
                {
                    newCode = value.Code;
                }
                else
                {
                    newCode = null;
                }
                if (this.dataType.Format != value.Format)
                {
                    newFormat = value.Format;
                }
                else
                {
                    newFormat = null;
                }
                if (this.dataType.FormatExt != value.FormatExt)
                {
                    newFormatExt = value.FormatExt;
                }
                else
                {
                    newFormatExt = null;
                }

                this.SaveOnServer(null, null, this.moduleId, null, null, null, newCode, newFormat, newFormatExt, null, null);

                // The cache then holds the caller's object, not a copy.
                this.dataType = value;
                this.loadedProperties["DataType"] = true;
            }
        }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                if (this.loadedProperties.ContainsKey("DescriptionString") == false)
                {
                    // Loaded once. Without a framework the value is null.
                    this.description = (string)((this.framework != null) ? this.framework.Description(Internals.ContextProvider.GetContext().InstanceId) : null);
                    this.loadedProperties["DescriptionString"] = true;
                }
                return this.description;
            }
            set
            {
                if (CanSave() == false)
                {
                    return;
                }
                // The general text limit is checked first, then the 1 to 64 character range below.
                if (TextValidation.Limits.ExceedsMaximum<string>(value))
                {
                    logger.Error("The maximum length of the Description Text is 65535");
                    throw new ArgumentException("The Description Text is too long!");
                }
                // An empty string and a 65-character string both throw ArgumentException. A string
                // of exactly 64 characters is accepted.
                if (value.Length < 1 || value.Length > 64)
                {
                    logger.Error("The maximum length of the Description is 64 chars");
                    throw new ArgumentException("The Description is too long!");
                }
                if (this.Parent != null)
                {
                    this.SaveOnServer(value, null, this.moduleId, null, null, null, null, null, null, null, null);
                }
                this.description = value;
                this.loadedProperties["DescriptionString"] = true;
            }
        }
        /// <summary>
        /// Gets or sets the xml device type.
        /// (see NDeviceTypes)
        /// </summary>
        /// <value>The xml device type.</value>
        public short DeviceType
        {
            get
            {
                if (this.loadedProperties.ContainsKey("DeviceType") == false)
                {
                    // Loaded once. Without a framework the value is 0.
                    this.deviceType = this.framework != null ?
                        this.framework.DeviceType(Internals.ContextProvider.GetContext().InstanceId) : (short)0;
                    this.loadedProperties["DeviceType"] = true;
                }

                return this.deviceType;
            }
            set
            {
                if (CanSave() == false)
                {
                    return;
                }

                if (this.Parent != null)
                {
                    this.SaveOnServer(null, value, this.moduleId, null, null, null, null, null, null, null, null);
                }

                this.deviceType = value;
                this.loadedProperties["DeviceType"] = true;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Action"/> is hidden.
        /// </summary>
        /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
        public bool Hidden
        {
            get
            {
                if (this.loadedProperties.ContainsKey("Hidden") == false)
                {
                    // Loaded once. Without a framework the value is false.
                    this.hidden = this.framework != null ?
                        this.framework.Hidden(Internals.ContextProvider.GetContext().InstanceId) : false;
                    this.loadedProperties["Hidden"] = true;
                }

                return this.hidden;
            }
            set
            {
                if (CanSave() == false)
                {
                    return;
                }

                if (this.Parent != null)
                {
                    this.SaveOnServer(null, null, this.moduleId, null, null, null, null, null, null, value, null);
                }

                this.hidden = value;
                this.loadedProperties["Hidden"] = true;
            }
        }
        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        /// <value>The last modified date.</value>
        public DateTime LastModifiedDate
        {
            get
            {
                if (this.loadedProperties.ContainsKey("LastModifiedDate") == false)
                {
                    this.lastModifiedDate = this.framework != null ? this.framework.LastModifiedDate(Internals.ContextProvider.GetContext().InstanceId) : DateTime.MinValue;
                    this.loadedProperties["LastModifiedDate"] = true;
                }

                return this.lastModifiedDate;
            }
            internal set
            {
                // Set by SaveOnServer after each write and by LoadFromFramework. No server write
                // is made.
                this.lastModifiedDate = value;
                this.loadedProperties["LastModifiedDate"] = true;
            }
        }
        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <value>The module.</value>
        public Module Module
        {
            get
            {
                // The search runs only when both a context and an environment exist. When no
                // module matches, the field stays null and the search runs again on the next get.
                if (this.module == null
                    && Internals.ContextProvider.GetContext() != null
                    && Internals.ContextProvider.GetEnvironment() != null)
                {
                    foreach (Module currentModule in Internals.ContextProvider.GetEnvironment().GetModules())
                    {
                        // Compares against the moduleId field rather than the ModuleId property,
                        // so this search does not trigger the lazy load of the module id.
                        if (this.moduleId == currentModule.ModuleId)
                        {
                            // Caches a new Module built from the match rather than the
                            // environment's own instance.
                            this.module = new Module(currentModule);
                            break;
                        }
                    }
                }
                return this.module;
            }
            internal set
            {
                this.module = value;
            }
        }

        /// <summary>
        /// Gets or sets the module ID.
        /// </summary>
        /// <value>The module ID.</value>
        public int ModuleId
        {
            get
            {
                if (this.loadedProperties.ContainsKey("ModuleId") == false)
                {
                    // Loaded once. Without a framework the value is 0.
                    this.moduleId = (this.framework != null) ? this.framework.ModuleID(Internals.ContextProvider.GetContext().InstanceId) : 0;
                    this.loadedProperties["ModuleId"] = true;
                }

                return this.moduleId;
            }
            internal set
            {
                this.moduleId = value;
                this.loadedProperties["ModuleId"] = true;
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public Actions Parent
        {
            get
            {
                // Set internally by the owning collection. When it is null, the action is treated
                // as disconnected throughout this class.
                return this.parent;
            }
            internal set
            {
                this.parent = value;
            }
        }

        public byte[] GetPrivateData()
        {
            if (!this.loadedProperties.ContainsKey("PrivateDataBase64"))
            {
                // Loaded once. Without a framework the value is null.
                this.privateData = (byte[])(this.framework != null ? this.framework.PrivateData(Internals.ContextProvider.GetContext().InstanceId) : null);
                this.loadedProperties["PrivateDataBase64"] = true;
            }
            if (this.privateData == null)
            {
                return null;
            }
            else
            {
                // Returns a clone, so callers cannot change the cached bytes.
                return (byte[])this.privateData.Clone();
            }
        }
        public void SetPrivateData(byte[] data)
        {
            byte[] dataCopy;
            int dataLength;

            if (CanSave() == false)
            {
                return;
            }

            if (data != null)
            {
                dataLength = data.Length;

                int? maxSmallBlobSize;
                // MaxSmallBlobSize is an int?. When it is null, the lifted comparison below is
                // false and no size limit applies. With a limit of 1000, 1001 bytes throws and
                // 1000 passes.
                maxSmallBlobSize = Internals.ContextProvider.GetContext().GetProperties().MaxSmallBlobSize;

                if (dataLength > maxSmallBlobSize)
                {
                    logger.Error("Tried to set private data greater than max length of " + maxSmallBlobSize + " bytes");
                    throw new ArgumentException("Tried to set private data greater than max length of " + maxSmallBlobSize + " bytes");
                }
            }

            if (this.Parent == null)
            {
                //only cache data 
                this.privateData = data != null ? (byte[])data.Clone() : data;
            }
            else if (data == null)
            {
                //save on server
                this.SaveOnServer(null, null, this.moduleId, null, new byte[0], null, null, null, null, null, null);
                this.privateData = new byte[0];
            }
            else
            {
                // Cloned before sending, so later changes to the caller's array reach neither the
                // server nor the cache.
                dataCopy = (byte[])data.Clone();
                //save on server
                this.SaveOnServer(null, null, this.moduleId, null, dataCopy, null, null, null, null, null, null);
                this.privateData = dataCopy;
            }
            this.loadedProperties["PrivateDataBase64"] = true;
        }
        public byte[] GetPublicData()
        {
            if (this.loadedProperties.ContainsKey("PublicDataBase64") == false)
            {
                // Loaded once. Without a framework the value is null.
                this.publicData = (byte[])(this.framework != null ? this.framework.PublicData(Internals.ContextProvider.GetContext().InstanceId) : null);
                this.loadedProperties["PublicDataBase64"] = true;
            }
            if (this.publicData == null)
            {
                return null;
            }
            else
            {
                // Returns a clone, so callers cannot change the cached bytes.
                return (byte[])this.publicData.Clone();
            }
        }
        public void SetPublicData(byte[] data)
        {
            byte[] dataCopy;
            int dataLength;

            if (CanSave() == false)
            {
                return;
            }

            if (data != null)
            {
                dataLength = data.Length;

                int? maxBigBlobSize;
                // MaxBigBlobSize is an int?. When it is null, the lifted comparison below is false
                // and no size limit applies.
                maxBigBlobSize = Internals.ContextProvider.GetContext().GetProperties().MaxBigBlobSize;

                if (dataLength > maxBigBlobSize)
                {
                    logger.Error("Tried to set public data greater than max length of " + maxBigBlobSize + " bytes");
                    throw new ArgumentException("Tried to set public data greater than max length of " + maxBigBlobSize + " bytes");
                }
            }

            if (this.Parent == null)
            {
                //only cache data 
                this.publicData = data != null ? (byte[])data.Clone() : data;
            }
            else if (data == null)
            {
                //save on server
                this.SaveOnServer(null, null, this.moduleId, new byte[0], null, null, null, null, null, null, null);
                this.publicData = new byte[0];
            }
            else
            {
                // Cloned before sending, so later changes to the caller's array reach neither the
                // server nor the cache.
                dataCopy = (byte[])data.Clone();
                //save on server
                this.SaveOnServer(null, null, this.moduleId, dataCopy, null, null, null, null, null, null, null);
                this.publicData = dataCopy;
            }
            this.loadedProperties["PublicDataBase64"] = true;
        }

        public int[] ReferencedActions
        {
            get
            {
                if ((this.loadedProperties.ContainsKey("ReferencedActionIDs") == false))
                {
                    // Loaded once. Without a framework the value is null. The getter returns a
                    // clone of the cached array.
                    this.referencedActionIds = (int[])(this.framework != null ? this.framework.ReferencedActionIDs(Internals.ContextProvider.GetContext().InstanceId) : null);
                    this.loadedProperties["ReferencedActionIDs"] = true;
                }
                if (this.referencedActionIds == null)
                {
                    return null;
                }
                else
                {
                    return (int[])this.referencedActionIds.Clone();
                }
            }
            set
            {
                int[] newValues;

                if (CanSave() == false)
                {
                    return;
                }

                // Without a parent, the ids are checked against the current patient through the
                // client core, and the array is cached only if the check passes.
                if (this.Parent == null)
                {
                    if ((value == null))
                    {
                        this.referencedActionIds = value;
                    }
                    else
                    {
                        newValues = (int[])value.Clone();
                        if (AllActionsBelongToCurrentPatient(newValues) == false)
                        {
                            logger.Error("There where actions in different sessions referenced!");
                            throw new ArgumentException("There where actions in different sessions referenced!");
                        }
                        this.referencedActionIds = newValues;
                    }
                    this.loadedProperties["ReferencedActionIDs"] = true;
                    return;
                }

                // With a parent, null is stored as an empty array both on the server and in the
                // cache.
                if (value == null)
                {
                    this.SaveOnServer(null, null, this.moduleId, null, null, new int[0], null, null, null, null, null);
                    this.referencedActionIds = new int[0];
                    this.loadedProperties["ReferencedActionIDs"] = true;
                    return;
                }

                newValues = (int[])value.Clone();

                //let the server check if all referenced actions are in same session
                if (AreReferencedActionsInPatient(newValues) == true)
                {
                    this.SaveOnServer(null, null, this.moduleId, null, null, newValues, null, null, null, null, null);
                    this.referencedActionIds = newValues;
                    this.loadedProperties["ReferencedActionIDs"] = true;
                }
                else
                {
                    logger.Error("There where actions in different sessions referenced!");
                    throw new ArgumentException("There where actions in different sessions referenced!");
                }
            }
        }

        public string UserInitials
        {
            get
            {
                if ((this.loadedProperties.ContainsKey("UserInitials") == false))
                {
                    // Loaded once. Without a framework the value is null.
                    this.userInitials = (string)(this.framework != null ? this.framework.UserInitials(Internals.ContextProvider.GetContext().InstanceId) : null);
                    this.loadedProperties["UserInitials"] = true;
                }
                return this.userInitials;
            }
            internal set
            {
                this.userInitials = value;
                this.loadedProperties["UserInitials"] = true;
            }
        }
        #endregion

        #region Internal members
        /// <summary>
        /// Gets the framework interface of this action.
        /// </summary>
        internal IAction FrameworkAction
        {
            get
            {
                // Exposes the wrapped framework object itself, which may be null.
                return this.framework;
            }
        }
        internal void RemoveLoadedFlag(string key)
        {
            // Dropping a key makes the next get of that property fetch its value from the
            // framework again.
            lock (this.ActionLock)
            {
                if ((this.loadedProperties.ContainsKey(key) == true))
                {
                    this.loadedProperties.Remove(key);
                }
            }
        }

        internal void ClearLoadedFlags()
        {
            // Drops every key, so every getter fetches its value again on next use.
            lock (this.ActionLock)
            {
                this.loadedProperties.Clear();
            }
        }

        /// <summary>
        /// Checks if the current module owns this action or may replace its owner.
        /// </summary>
        internal bool IsOwnedByCurrentModule()
        {
            // ModuleId may load from the framework. The alias check runs only when the module ids
            // differ.
            return this.ModuleId == Internals.ContextProvider.GetContext().ModuleId || this.CanCurrentModuleReplaceOwner();
        }
        #endregion

        #region Implementation of IChain

        bool IChain.HandleRequest(INCEventArgs args)
        {
            // Accepts every request without looking at its arguments.
            return true;
        }

        #endregion

        #region IComparable<Action> Member

        public int CompareTo(Action other)
        {
            // Orders actions by CreateDate and then by Id. With equal dates and Ids 10 and 4, the
            // result is 6, so the action with Id 4 sorts first. Either CreateDate getter may load
            // from the framework.
            if (this.CreateDate == other.CreateDate)
            {
                return Id - other.Id;
            }

            if (this.CreateDate < other.CreateDate)
            {
                return -1;
            }

            return 1;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Combines manufacturer id and manufacturer module id into one key.
        /// </summary>
        private static int GetManufacturerModuleKey(IManufacModulIds ids)
        {
            int manufacturerPart;
            int modulePart;

            // The manufacturer id fills the upper 16 bits and the module id is added below it.
            // With manufacturer 3 and module 5, the key is 196608 + 5 = 196613.
            manufacturerPart = ids.ManufactureID(Internals.ContextProvider.GetContext().InstanceId) << 16;
            modulePart = ids.ManufactureModuleID(Internals.ContextProvider.GetContext().InstanceId);

            // checked makes an overflowing addition throw OverflowException instead of wrapping
            // around.
            return checked(manufacturerPart + modulePart);
        }

        /// <summary>
        /// Checks if the current module is an alias that may replace the module owning this action.
        /// </summary>
        private bool CanCurrentModuleReplaceOwner()
        {
            int currentModuleId;
            List<IModuleAlias> manufacturerAliasList;

            ModuleContext context = Internals.ContextProvider.GetContext();
            currentModuleId = context.ModuleId;
            // The alias list comes from the client core viewed as ISettings. A null list means
            // there is no alias, so the result is false.
            manufacturerAliasList = ((ISettings)context.GetClientCore()).GetModuleAliases(context.InstanceId);
            if (manufacturerAliasList == null)
            {
                return false;
            }

            foreach (IModuleAlias manufacturerAlias in manufacturerAliasList)
            {
                // This alias's own combined key is compared below with the current module id.
                int aliasModuleId = GetManufacturerModuleKey(manufacturerAlias.ManModIds(context.InstanceId));
                if (manufacturerAlias.CanReplaceManModIds(context.InstanceId) != null)
                {
                    foreach (IManufacModulIds manufacturerIDPair in manufacturerAlias.CanReplaceManModIds(context.InstanceId))
                    {
                        int replaceableModuleId = GetManufacturerModuleKey(manufacturerIDPair);
                        // Returns true only when the current module is this alias and this
                        // action's owner is one of the pairs the alias may replace.
                        if (currentModuleId == aliasModuleId && this.ModuleId == replaceableModuleId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if any action of the patient references this action.
        /// </summary>
        private bool IsReferencedByOtherAction()
        {
            List<int> referencedIds = new List<int>();

            // The action must sit four parent levels deep, with Sessions available at the top.
            // Each missing level throws an InvalidOperationException.
            if (this.Parent == null)
            {
                logger.Error("Action is not embedded in a session! Can not check if it is fixed for calculating the next action");
                throw new InvalidOperationException("Action is not embedded in a session! Can not check if it is fixed for calculating the next action");
            }

            if (this.Parent.Parent == null)
            {
                logger.Error("Session is not embedded in a patient! Can not check if it is fixed for calculating the next action");
                throw new InvalidOperationException("Session is not embedded in a patient! Can not check if it is fixed for calculating the next action");
            }

            if (this.Parent.Parent.Parent == null)
            {
                logger.Error("Patient is not embedded in an Patient list! Can not check if it is fixed for calculating the next action");
                throw new InvalidOperationException("Patient is not embedded in an Patient list! Can not check if it is fixed for calculating the next action");
            }

            if (this.Parent.Parent.Parent.Parent == null)
            {
                logger.Error(ProtectedText.Strings.Get(4250));
                throw new InvalidOperationException(ProtectedText.Strings.Get(4384));
            }

            if (this.Parent.Parent.Parent.Parent.Sessions == null)
            {
                logger.Error(ProtectedText.Strings.Get(4518));
                throw new InvalidOperationException(ProtectedText.Strings.Get(4652));
            }

            // Gathers the referenced ids of every action in every session, this one included, and
            // skips sessions that have no actions.
            foreach (Session session in this.Parent.Parent.Parent.Parent.Sessions)
            {
                if (session.Actions == null)
                {
                    continue;
                }
                foreach (Action action in session.Actions)
                {
                    if (action.ReferencedActions != null)
                    {
                        int[] ids = action.ReferencedActions;
                        for (int i = 0; i < ids.Length; i++)
                        {
                            referencedIds.Add(ids[i]);
                        }
                    }
                }
            }
            // Returns true when any gathered reference names this action's Id.
            return referencedIds.Contains(this.Id);
        }

        /// <summary>
        /// Checks if all given action ids belong to actions of the current patient.
        /// </summary>
        private static bool AllActionsBelongToCurrentPatient(int[] actionIds)
        {
            INoahClient client;
            int instanceId;
            List<int> patientActionIds;

            // A null or empty list has nothing to check, so the result is true.
            if (actionIds == null)
            {
                return true;
            }

            if (actionIds.Count() == 0)
            {
                return true;
            }

            client = (INoahClient)Internals.ContextProvider.GetContext().GetClientCore();
            if (client == null)
            {
                logger.Error("Framework was not initialized!");
                throw new InvalidOperationException("Framework was not initialized!");
            }

            instanceId = Internals.ContextProvider.GetContext().InstanceId;

            patientActionIds = new List<int>();
            // Collects every action id in the current patient's sessions through the framework
            // interfaces rather than the cached object tree.
            foreach (ISession session in ((IPatient)((IClientCore)client).CurrentPatient(instanceId)).SessionsIF(instanceId))
            {
                if (session.ActionsIF(instanceId) != null)
                {
                    foreach (IAction actionIF in session.ActionsIF(instanceId))
                    {
                        patientActionIds.Add(((IBaseObject)actionIF).ID(instanceId));
                    }
                }
            }

            // A non-empty request against a patient with no actions at all returns false.
            if (patientActionIds.Count == 0)
            {
                return false;
            }

            // Except removes each id found among the patient's actions. With [3,8] against patient
            // ids [3,4], 8 remains, so the result is false.
            return actionIds.Except(patientActionIds).Count() == 0;
        }

        /// <summary>
        /// Checks if all newly referenced actions belong to the patient of this action.
        /// </summary>
        private bool AreReferencedActionsInPatient(int[] newValues)
        {
            List<int> IdList;
            List<int> newIds;
            List<int> idsNotInPatient;

            // The parent chain is checked before the null and empty cases below, so even a null
            // value needs the full tree.
            if (this.Parent == null)
            {
                logger.Error("Action is not embedded in a session! Can not check if the referenced actions are valid");
                throw new InvalidOperationException("Action is not embedded in a session! Can not check if the referenced actions are valid");
            }

            if (this.Parent.Parent == null)
            {
                logger.Error("Session is not embedded in a patient! Can not check if the referenced actions are valid");
                throw new InvalidOperationException("Session is not embedded in a patient! Can not check if the referenced actions are valid");
            }

            if (this.Parent.Parent.Parent == null)
            {
                logger.Error("Patient is not embedded in an Patient list! Can not check if the referenced actions are valid");
                throw new InvalidOperationException("Patient is not embedded in an Patient list! Can not check if the referenced actions are valid");
            }

            if (this.Parent.Parent.Parent.Parent == null)
            {
                logger.Error(ProtectedText.Strings.Get(5850));
                throw new InvalidOperationException(ProtectedText.Strings.Get(5984));
            }

            if (this.Parent.Parent.Parent.Parent.Sessions == null)
            {
                logger.Error(ProtectedText.Strings.Get(6118));
                throw new InvalidOperationException(ProtectedText.Strings.Get(6252));
            }

            if (newValues == null)
            {
                return true;
            }

            if (newValues.Count() == 0)
            {
                return true;
            }

            IdList = new List<int>();
            // Collects the Ids of all actions in all sessions of the object tree, skipping
            // sessions that have no actions.
            foreach (Session session in this.Parent.Parent.Parent.Parent.Sessions)
            {
                if (session.Actions != null)
                {
                    foreach (Action action in session.Actions)
                    {
                        IdList.Add(action.Id);
                    }
                }
            }

            // A non-empty request against a tree with no actions returns false.
            if (IdList.Count == 0)
            {
                return false;
            }

            // Ids already referenced are removed before checking, so only newly added references
            // must belong to the patient.
            if (this.referencedActionIds != null)
            {
                newIds = newValues.Except(this.referencedActionIds).ToList();
            }
            else
            {
                newIds = newValues.ToList();
            }
            idsNotInPatient = newIds.Except(IdList).ToList();

            return (idsNotInPatient.Count == 0);
        }

        /// <summary>
        /// Checks if this action may be changed; throws if changing is not allowed.
        /// </summary>
        private bool CanSave()
        {
            DateTime currentCreateDate;

            // Archived actions can never be changed.
            if (this.isAnArchivedAction)
            {
                logger.Error(ProtectedText.Strings.Get(6386));
                throw new InvalidOperationException(ProtectedText.Strings.Get(6464));
            }

            //If there is no Parent we are working on a disconnected client
            if (this.parent == null)
            {
                return true;
            }

            ModuleContext context = Internals.ContextProvider.GetContext();
            // CreateDate may load from the framework on this first use.
            currentCreateDate = this.CreateDate;

            // Only the calendar dates are compared. An action created yesterday at 23:59 fails
            // against a server time from today, unless the context allows EditOldActions.
            if (currentCreateDate.Date != ((IClientCore)context.GetClientCore()).NoahServerTime(context.InstanceId).Date
                && !context.EditOldActions)
            {
                logger.Error("Not saving on server because this action is not from today");
                throw new InvalidOperationException("Not saving on server because this action is not from today");
            }

            // Any reference to this action from the patient's actions blocks the change, whichever
            // module owns the action.
            if (this.IsReferencedByOtherAction())
            {
                logger.Error("Not saving on server because this action is a referenced action and we can not proceed the update.");
                throw new InvalidOperationException("Not saving on server because this action is a referenced action and we can not proceed the update.");
            }

            // The owning module may save, and so may an alias module that is allowed to replace
            // the owner.
            if (this.ModuleId == context.ModuleId)
            {
                return true;
            }

            if (this.CanCurrentModuleReplaceOwner())
            {
                return true;
            }

            // Every remaining case is logged and throws, so this method never returns false.
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat(ProtectedText.Strings.Get(6986), this.Id);
            }
            logger.Error(ProtectedText.Strings.Get(7140));
            throw new InvalidOperationException(ProtectedText.Strings.Get(7306));
        }
        #endregion
    }
}
