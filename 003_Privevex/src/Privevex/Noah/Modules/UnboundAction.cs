/*
 * Holds one pending action and lazily reads each of its properties from a client interface,
 * writing edits back through the same interface. The changedPropertyNames dictionary marks which
 * cached fields already hold a loaded or locally set value. Getters fetch only when their key is
 * absent, and RemoveChange or ClearChanges force a fresh read. Every public setter first passes
 * CheckEditable. It then stores the value locally when the action has no parent list, or sends a
 * single-field Update and stores the value after that call returns. Update(item) takes over
 * several changed fields from another instance while _isUpdating silences the per-field calls,
 * sends them in one combined call, and restores the old fields if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Represents an action that is pending distribution to a module.
    /// </summary>
    public sealed partial class UnboundAction : NoahObjectBase, IComparable<UnboundAction>
    {
        #region private fields
        /// <summary>
        /// Shared by all instances; errors and refused edits are written here just before the
        /// matching exception is thrown.
        /// </summary>
        static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private bool _isUpdating = false; // Flag to indicate that this instance is busy updating record
        /// <summary>
        /// Set only on instances built by GetArchivedActions; CheckEditable then throws on every
        /// edit, so archived versions can be read but not changed.
        /// </summary>
        private bool _isArchive = false;

        /// <summary>
        /// Cached property values; each one counts only while its name is a key in
        /// changedPropertyNames, otherwise the getter overwrites it with the server value on the
        /// next read.
        /// </summary>
        private DateTime _actionGroup;
        private DateTime _createDate;
        private DateTime _lastModifiedDate;
        private string _description;
        private short _deviceType;
        private bool _hidden;
        private int _moduleId;
        private DataType _dataType;
        private Module _module;
        /// <summary>
        /// When null the action is detached: setters change only these fields and CheckEditable
        /// skips its date, reference and module checks. When set, each edit is also sent through
        /// the client interface.
        /// </summary>
        private UnboundActions _parent;
        private byte[] _privateData; 
        private byte[] _publicData;
        private int[] _referencedActions;
        private string _userInitials;

        /// <summary>
        /// May be null; getters then fall back to DateTime.MinValue, 0, false or null, and the
        /// internal Update throws instead of storing.
        /// </summary>
        internal readonly Privevex.Noah.ClientIF.IUnBoundAction _clientInterface;
        /// <summary>
        /// Only the presence of a key matters: every write stores true and all lookups use
        /// ContainsKey or TryGetValue. In Update(item) the other instance's keys decide which of
        /// its fields are taken over.
        /// </summary>
        private readonly Dictionary<string, bool> changedPropertyNames = new Dictionary<string, bool>();
        #endregion //private fields

        /// <summary>
        /// Fills most cached fields from one Retrieve call, passing fields by ref where they map
        /// directly and locals where a value needs assembling. The data type parts become a
        /// DataType only when none is held yet, so an existing one is kept. Retrieved properties
        /// are then marked loaded so their getters skip separate server calls; public data, private
        /// data and referenced actions are not marked and still load on first access.
        /// </summary>
        private void LoadFromBackingStore()
        {
            int id = 0;
            int unusedId = 0;
            bool unusedFlag = false;
            short dataTypeCode = 0;
            short dataFormatStd = 0;
            short dataFormatExt = 0;
            _clientInterface.Retrieve(Core.Instance.InstanceId, ref id, ref _createDate, ref _lastModifiedDate,
                ref unusedId, ref _userInitials, ref _moduleId, ref _description, ref _deviceType,
                ref dataTypeCode, ref dataFormatStd, ref dataFormatExt, ref unusedFlag, ref _hidden, ref _actionGroup);
            if (_dataType == null)
            {
                DataType dataType = new DataType();
                dataType.Code = dataTypeCode;
                dataType.Format = dataFormatStd;
                dataType.FormatExt = dataFormatExt;
                _dataType = dataType;
            }
            // Assigned through the property, which writes the base class id.
            Id = id;
            changedPropertyNames["CreateDate"] = true;
            changedPropertyNames["LastModifiedDate"] = true;
            changedPropertyNames["UserInitials"] = true;
            changedPropertyNames["ModuleId"] = true;
            changedPropertyNames["Description"] = true;
            changedPropertyNames["DeviceType"] = true;
            changedPropertyNames["DataType"] = true;
            changedPropertyNames["Hidden"] = true;
            changedPropertyNames["ActionGroup"] = true;
        }

        /// <summary>
        /// Null-aware element-by-element comparison using the default equality comparer. Two nulls
        /// count as equal; null against any array, even an empty one, differs; [1,2] vs [1,2] is
        /// equal, [1,2] vs [1,3] differs at index 1.
        /// </summary>
        private static bool ArraysDiffer<T>(T[] first, T[] second)
        {
            if (first == null && second == null)
                return false;
            if (first == null || second == null)
                return true;
            if (first.Length != second.Length)
                return true;
            for (int i = 0; i < first.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(first[i], second[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the changed properties of the given action to this action and stores them in one call.
        /// </summary>
        public void Update(UnboundAction item)
        {
            // A field is taken over only when it differs from this instance and item marks it in
            // changedPropertyNames. The comparisons read the raw fields of both instances, not the
            // lazy getters.
            if (item.changedPropertyNames == null)
                return;

            List<string> changes = new List<string>();
            // Snapshot used by the catch block to restore exactly the fields named in changes.
            // Arrays and the data type are copied because later steps replace them or, for
            // DataType, edit the held instance in place.
            string oldDescription = _description;
            byte[] oldPublicData = _publicData == null ? null : (byte[])_publicData.Clone();
            byte[] oldPrivateData = _privateData == null ? null : (byte[])_privateData.Clone();
            int[] oldReferencedActions = _referencedActions == null ? null : (int[])_referencedActions.Clone();
            DateTime oldActionGroup = _actionGroup;
            short oldDeviceType = _deviceType;
            DataType oldDataType = _dataType == null ? null : _dataType.Copy();
            bool oldHidden = _hidden;

            // Each value stays null unless its field changed, so the combined call carries only
            // changed parts, matching how the setters pass null for fields they leave alone.
            string newDescription = null;
            byte[] newPublicData = null;
            byte[] newPrivateData = null;
            int[] newReferencedActions = null;
            DateTime? newActionGroup = null;
            short? newDeviceType = null;
            short? newDataTypeCode = null;
            short? newDataFormatStd = null;
            short? newDataFormatExt = null;
            bool? newHidden = null;

            try
            {
                // While this is true the setters below still run CheckEditable and write the local
                // field, but their internal Update call returns at once, so nothing reaches the
                // server field by field.
                _isUpdating = true;
                bool found;
                if (_description != item._description
                    && item.changedPropertyNames.TryGetValue("Description", out found))
                {
                    // The setter still enforces the 1 to 64 character rule and the edit checks, so
                    // an invalid description throws before "Description" is added to changes.
                    Description = item._description;
                    newDescription = _description;
                    changes.Add("Description");
                }
                if (ArraysDiffer(_publicData, item._publicData)
                    && item.changedPropertyNames.TryGetValue("PublicData", out found))
                {
                    // SetPublicData clones item's array, so the two instances never share the
                    // buffer; with a parent a null array is stored as an empty one.
                    SetPublicData(item._publicData);
                    newPublicData = _publicData;
                    changes.Add("PublicData");
                }
                if (ArraysDiffer(_privateData, item._privateData)
                    && item.changedPropertyNames.TryGetValue("PrivateData", out found))
                {
                    SetPrivateData(item._privateData);
                    newPrivateData = _privateData;
                    changes.Add("PrivateData");
                }
                if (ArraysDiffer(_referencedActions, item._referencedActions)
                    && item.changedPropertyNames.TryGetValue("ReferencedActions", out found))
                {
                    // The setter clones item's array; the new value passed on is this instance's
                    // own copy.
                    ReferencedActions = item._referencedActions;
                    newReferencedActions = _referencedActions;
                    changes.Add("ReferencedActions");
                }
                if (_actionGroup != item._actionGroup
                    && item.changedPropertyNames.TryGetValue("ActionGroup", out found))
                {
                    ActionGroup = item._actionGroup;
                    newActionGroup = item._actionGroup;
                    changes.Add("ActionGroup");
                }
                if (_deviceType != item._deviceType
                    && item.changedPropertyNames.TryGetValue("DeviceType", out found))
                {
                    DeviceType = item._deviceType;
                    newDeviceType = item._deviceType;
                    changes.Add("DeviceType");
                }
                // DataType is edited in place on the held instance rather than through its setter,
                // so the setter's editable check runs here. Each differing part adds "DataType"
                // again, so the list may hold it up to three times.
                if (!ReferenceEquals(_dataType, item._dataType)
                    && item.changedPropertyNames.TryGetValue("DataType", out found)
                    && item._dataType != null)
                {
                    // Its result is not tested; it returns true or throws, so a refused edit ends
                    // the update in the catch block.
                    CheckEditable();
                    if (_dataType.Code != item._dataType.Code)
                    {
                        newDataTypeCode = item._dataType.Code;
                        _dataType.Code = newDataTypeCode.Value;
                        changes.Add("DataType");
                    }
                    if (_dataType.Format != item._dataType.Format)
                    {
                        newDataFormatStd = item._dataType.Format;
                        _dataType.Format = newDataFormatStd.Value;
                        changes.Add("DataType");
                    }
                    if (_dataType.FormatExt != item._dataType.FormatExt)
                    {
                        newDataFormatExt = item._dataType.FormatExt;
                        _dataType.FormatExt = newDataFormatExt.Value;
                        changes.Add("DataType");
                    }
                }
                if (_hidden != item._hidden
                    && item.changedPropertyNames.TryGetValue("Hidden", out found))
                {
                    Hidden = item._hidden;
                    newHidden = _hidden;
                    changes.Add("Hidden");
                }
                // This exception also passes through the catch block, which logs it and, with
                // nothing in changes, restores no field before rethrowing.
                if (changes.Count == 0)
                    throw new InvalidOperationException(@"The given unbound action holds no changes to update.");

                // Must be cleared before the combined call, or the internal Update would return
                // without storing anything. Without a parent list the values are only kept
                // locally, as in the setters.
                _isUpdating = false;
                if (_parent != null)
                {
                    Update(newDescription, newDeviceType, _moduleId, newPublicData, newPrivateData, newReferencedActions,
                        newDataTypeCode, newDataFormatStd, newDataFormatExt, newHidden, newActionGroup);
                }
            }
            catch (Exception ex)
            {
                // Only fields recorded in changes are restored; the keys the setters added to
                // changedPropertyNames stay in place.
                logger.Error(ex);
                if (changes.Contains("Description"))
                    _description = oldDescription;
                if (changes.Contains("PublicData"))
                    _publicData = oldPublicData;
                if (changes.Contains("PrivateData"))
                    _privateData = oldPrivateData;
                if (changes.Contains("ReferencedActions"))
                    _referencedActions = oldReferencedActions;
                if (changes.Contains("ActionGroup"))
                    _actionGroup = oldActionGroup;
                if (changes.Contains("DeviceType"))
                    _deviceType = oldDeviceType;
                // The copy taken before is put back because the held instance itself was edited in
                // place.
                if (changes.Contains("DataType"))
                    _dataType = oldDataType;
                if (changes.Contains("Hidden"))
                    _hidden = oldHidden;
                throw;
            }
            finally
            {
                // Reset in every outcome so later single-field edits reach the server again.
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Gets the number of archived versions of this action.
        /// </summary>
        public int GetArchivedActionsCount()
        {
            // An action with Id 0 or without a client interface reports 0 without asking the
            // server.
            if (Id == 0)
                return 0;
            if (_clientInterface == null)
                return 0;
            return ((Privevex.Noah.ClientIF.IClientCore)Core.Instance.GetClientCore())
                .GetArchivedActionsCount(Core.Instance.InstanceId, Id, true);
        }

        /// <summary>
        /// Gets the archived versions of this action.
        /// </summary>
        public ReadOnlyCollection<UnboundAction> GetArchivedActions()
        {
            // Null rather than an empty collection is returned both for Id 0 and when the server
            // gives no list.
            if (Id == 0)
                return null;
            List<Privevex.Noah.ClientIF.IUnBoundAction> archivedActions =
                ((Privevex.Noah.ClientIF.IClientCore)Core.Instance.GetClientCore())
                    .GetArchivedUnBoundActions(Core.Instance.InstanceId, Id);
            if (archivedActions != null)
            {
                List<UnboundAction> result = new List<UnboundAction>();
                foreach (Privevex.Noah.ClientIF.IUnBoundAction archivedAction in archivedActions)
                {
                    // Each archived version has no parent and the archive flag, so its getters
                    // still lazy-load through its own interface while every edit throws in
                    // CheckEditable.
                    result.Add(new UnboundAction(archivedAction, (UnboundActions)null) { _isArchive = true });
                }
                return result.AsReadOnly();
            }
            return null;
        }

        /// <summary>
        /// Sends one update in which non-null arguments carry the changed values, then rereads
        /// LastModifiedDate from the server so the local timestamp follows the stored record.
        /// Setters call this before writing their field, so when it throws the field keeps its old
        /// value.
        /// </summary>
        internal void Update(string description, short? deviceType, int? moduleId, byte[] publicData,
            byte[] privateData, int[] referencedActions, short? dataTypeCode, short? dataFormatStd,
            short? dataFormatExt, bool? hidden, DateTime? actionGroup)
        {
            // Returning early here lets Update(item) reuse the setters without one server call per
            // field.
            if (_isUpdating)
                return;
            if (_clientInterface == null)
            {
                logger.Error(@"The unbound action cannot be updated because it has no connection to the server.");
                throw new InvalidOperationException(@"The unbound action cannot be updated because it has no connection to the server.");
            }
            _clientInterface.Update(Core.Instance.InstanceId, description, deviceType, moduleId, publicData,
                privateData, referencedActions, dataTypeCode, dataFormatStd, dataFormatExt, hidden, actionGroup);
            LastModifiedDate = _clientInterface.LastModifiedDate(Core.Instance.InstanceId);
        }

        #region public methods and properties
        /// <summary>
        /// Gets an unique identifer for this action.
        /// </summary>
        public new int Id
        {
            get
            { return base.Id; }
            // Internal setter; reads and writes go straight to the base class id.
            internal set
            { base.Id = value; }
        }

        /// <summary>
        /// Gets a deep copy of this action.
        /// </summary>
        public UnboundAction Copy()
        {
            UnboundAction returnMe = new UnboundAction(this);
            return returnMe;
        }

        /// <summary>
        /// When this action has been signaled as ready. Eg. a Yes/No answer has been provided by the driver
        /// </summary>
        public DateTime ActionGroup
        {
            get
            {
                // Read from the server once, then served from the field until RemoveChange or
                // ClearChanges drops the key.
                if (!changedPropertyNames.ContainsKey("ActionGroup"))
                {
                    _actionGroup = (_clientInterface != null)
                        ? _clientInterface.ActionGroup(Core.Instance.InstanceId)
                        : DateTime.MinValue;
                    changedPropertyNames["ActionGroup"] = true;
                }
                return _actionGroup;
            }
            set
            {
                if (!CheckEditable())
                    return;
                // Detached: the value stays local. With a parent the server call comes first, so a
                // failing call leaves the field unchanged.
                if (_parent == null)
                    _actionGroup = value;
                else
                {
                    Update(null, null, _moduleId, null, null, null, null, null, null, null, value);
                    _actionGroup = value;
                }
                changedPropertyNames["ActionGroup"] = true;
            }
        }

        /// <summary>
        /// Gets date of creation.
        /// </summary>
        public DateTime CreateDate
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("CreateDate"))
                {
                    _createDate = (_clientInterface != null)
                        ? _clientInterface.CreateDate(Core.Instance.InstanceId)
                        : DateTime.MinValue;
                    changedPropertyNames["CreateDate"] = true;
                }
                return _createDate;
            }
            internal set
            {
                _createDate = value;
                changedPropertyNames["CreateDate"] = true;
            } 
            //readonly property in db
        }

        /// <summary>
        /// Returns the datatype associated with this action.
        /// </summary>
        public DataType DataType
        {
            get
            {
                // A detached action hands out the held instance itself, which may be null; a
                // caller changing it changes this action's data type directly.
                if (_parent == null)
                    return _dataType;
                // Once loaded, a copy is returned so callers cannot change the cached value in
                // place.
                if (changedPropertyNames.ContainsKey("DataType"))
                {
                    return (DataType)_dataType.Copy();
                }
                if (_clientInterface != null)
                {
                    _dataType = new DataType(_clientInterface.DataTypeCode(Core.Instance.InstanceId),
                        _clientInterface.DataFmtStd(Core.Instance.InstanceId),
                        _clientInterface.DataFmtExt(Core.Instance.InstanceId));
                    changedPropertyNames["DataType"] = true;
                }
                else if (_dataType == null)
                {
                    // An empty DataType is created without marking the key, so later reads still
                    // check for a client interface first.
                    _dataType = new DataType();
                }
                return (DataType)_dataType.Copy();
            }
            set
            {
                if (!CheckEditable())
                    return;
                if (_parent != null)
                {
                    // Only differing parts are sent: held Code 3, Format 1, FormatExt 0 and new
                    // Code 3, Format 2, FormatExt 0 sends null, 2, null. Afterwards the caller's
                    // object itself is held, not a copy.
                    short? vCode = _dataType.Code != value.Code ? (short?)value.Code : null;
                    short? vfmtStd = _dataType.Format != value.Format ? (short?)value.Format : null;
                    short? vFmtExt = _dataType.FormatExt != value.FormatExt ? (short?)value.FormatExt : null;
                    Update(null, null, _moduleId, null, null, null, vCode, vfmtStd, vFmtExt, null, null);
                    _dataType = value;
                }
                else
                {
                    // The format combination is checked locally only for a detached action; with a
                    // parent no local check runs.
                    if (!value.IsValidConfigFormat())
                    {
                        throw new InvalidOperationException(@"Invalid datatype format combination.");
                    }
                    _dataType = value;
                }
                changedPropertyNames["DataType"] = true;
            }
        }

        /// <summary>
        /// Gets or sets the short description of this action.
        /// </summary>
        public string Description
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("Description"))
                {
                    _description = (_clientInterface != null)
                        ? _clientInterface.Description(Core.Instance.InstanceId)
                        : null;
                    changedPropertyNames["Description"] = true;
                }
                return _description;
            }
            set
            {
                if (!CheckEditable())
                    return;
                if (value == null)
                {
                    logger.Error(@"The description of an unbound action cannot be null.");
                    throw new ArgumentException(@"The description of an unbound action cannot be null.");
                }
                // Length counts UTF-16 characters: "" and a 65-character string throw, 1 to 64
                // pass. CheckEditable runs first, so an archived action throws
                // InvalidOperationException before the value is examined.
                if (value.Length < 1 || value.Length > 64)
                {
                    logger.Error(@"The description of an unbound action must be between 1 and 64 characters long.");
                    throw new ArgumentException(@"The description of an unbound action must be between 1 and 64 characters long.");
                }
                if (_parent == null)
                    _description = value;
                else
                {
                    // Server first, then the field, so a rejected update leaves the old
                    // description.
                    Update(value, null, _moduleId, null, null, null, null, null, null, null, null);
                    _description = value;
                }
                changedPropertyNames["Description"] = true;
            }
        }

        /// <summary>
        /// Gets or sets the device type of this action.
        /// </summary>
        public short DeviceType
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("DeviceType"))
                {
                    _deviceType = (_clientInterface != null)
                        ? _clientInterface.DeviceType(Core.Instance.InstanceId)
                        : (short)0;
                    changedPropertyNames["DeviceType"] = true;
                }
                return _deviceType;
            }
            set
            {
                if (!CheckEditable())
                    return;
                if (_parent == null)
                {
                    _deviceType = value;
                }
                else
                {
                    Update(null, value, _moduleId, null, null, null, null, null, null, null, null);
                    _deviceType = value;
                }
                changedPropertyNames["DeviceType"] = true;
            }
        }

        /// <summary>
        /// Gets or sets whether this action is hidden.
        /// </summary>
        public bool Hidden
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("Hidden"))
                {
                    _hidden = (_clientInterface != null)
                        ? _clientInterface.Hidden(Core.Instance.InstanceId)
                        : false;
                    changedPropertyNames["Hidden"] = true;
                }
                return _hidden;
            }
            set
            {
                if (!CheckEditable())
                    return;
                if (_parent == null)
                {
                    _hidden = value;
                }
                else
                {
                    Update(null, null, _moduleId, null, null, null, null, null, null, value , null);
                    _hidden = value;
                }
                changedPropertyNames["Hidden"] = true;
            }
        }

        /// <summary>
        /// Gets the date of the last modification.
        /// </summary>
        public DateTime LastModifiedDate
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("LastModifiedDate"))
                {
                    _lastModifiedDate = (_clientInterface != null)
                        ? _clientInterface.LastModifiedDate(Core.Instance.InstanceId)
                        : DateTime.MinValue;
                    changedPropertyNames["LastModifiedDate"] = true;
                }
                return _lastModifiedDate;
            }
            internal set
            {
                _lastModifiedDate = value;
                changedPropertyNames["LastModifiedDate"] = true;
            }
            //readonly property in db
        }

        /// <summary>
        /// Gets the Module associated with this action. This property is lazy loaded.
        /// </summary>
        public Module Module
        {
            get
            {
                // Searched only once the core is initialized and a module manager exists, matching
                // on the _moduleId field as it stands. When nothing matches, _module stays null
                // and the search runs again on the next read.
                if (_module == null && Core.Instance.IsInitialized() && Core.ModuleManager != null)
                {
                    foreach (Module eM in Core.ModuleManager.GetModules())
                    {
                        if (_moduleId == eM.ModuleId)
                        {
                            // A new Module built from the manager's entry is cached, so later
                            // reads return the same instance.
                            _module = new Module(eM);
                            break;
                        }
                    }                    
                }
                return _module;
            }
            internal set
            {
                _module = value;
            }
        }

        /// <summary>
        /// Gets the module id of the module this action is associated with.
        /// </summary>
        public int ModuleId
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("ModuleId"))
                {
                    _moduleId = (_clientInterface!=null)?_clientInterface.ModuleID(Core.Instance.InstanceId):0;
                    changedPropertyNames["ModuleId"] = true;
                }
                return _moduleId;
            }
            internal set
            {
                _moduleId = value;
                changedPropertyNames["ModuleId"] = true;
            }
        }

        /// <summary>
        /// Gets the unbound action list for the associated module. eg this action is in.
        /// </summary>
        public UnboundActions Parent
        {
            get
            {
                return _parent;
            }
            internal set
            {
                _parent = value;
            }
        }

        /// <summary>
        /// Gets a copy of the private data of this action.
        /// </summary>
        public byte[] GetPrivateData()
        {
            // must lazy load because could be a MB action so not yet in db.
            if (!changedPropertyNames.ContainsKey("PrivateData"))
            {
                _privateData = (_clientInterface != null)
                    ? _clientInterface.PrivateData(Core.Instance.InstanceId)
                    : null;
                changedPropertyNames["PrivateData"] = true;
            }
            if (_privateData == null)
                return null;
            // A clone is returned so callers cannot alter the cached bytes; a loaded null stays
            // null.
            return (byte[])_privateData.Clone();
        }

        /// <summary>
        /// Sets the private data of this action.
        /// </summary>
        public void SetPrivateData(byte[] data)
        {
            if (!CheckEditable())
                return;
            byte[] newData;
            if (_parent == null)
            {
                // Detached, null stays null; with a parent, null is sent and stored as an empty
                // array, so GetPrivateData then returns an empty array rather than null.
                _privateData = data == null ? null : (byte[])data.Clone();
            }
            else if (data == null)
            {
                Update(null, null, _moduleId, null, new byte[0], null, null, null, null, null, null);
                _privateData = new byte[0];
            }
            else
            {
                // Cloned before the call, so the caller's later changes to its array affect
                // neither the sent value nor the field.
                newData = (byte[])data.Clone();
                Update(null, null, _moduleId, null, newData, null, null, null, null, null, null);
                _privateData = newData;
            }
            changedPropertyNames["PrivateData"] = true;
        }

        /// <summary>
        /// Gets a copy of the public data of this action.
        /// </summary>
        public byte[] GetPublicData()
        {
            // must lazy load because could be a MB action so not yet in db.
            if (!changedPropertyNames.ContainsKey("PublicData"))
            {
                _publicData = (_clientInterface != null)
                    ? _clientInterface.PublicData(Core.Instance.InstanceId)
                    : null;
                changedPropertyNames["PublicData"] = true;
            }
            if (_publicData == null)
                return null;
            return (byte[])_publicData.Clone();
        }

        /// <summary>
        /// Packs two ids into one int: the manufacturer id shifted left 16 bits plus the module id,
        /// so 2 and 5 give 2 × 65536 + 5 = 131077. The checked context makes an overflowing
        /// addition throw OverflowException; an argument not implementing the interface throws
        /// InvalidCastException.
        /// </summary>
        private static int CalculateChecksum(object manufacturerIds)
        {
            return checked((((Privevex.Noah.ClientIF.IManufacModulIds)manufacturerIds).ManufactureID(Core.Instance.InstanceId) << (sizeof(short)*8))
                   + ((Privevex.Noah.ClientIF.IManufacModulIds)manufacturerIds).ManufactureModuleID(Core.Instance.InstanceId));
        }

        /// <summary>
        /// True when the action belongs to the core's own module or when a module alias lets the
        /// core's module stand in for the action's module.
        /// </summary>
        internal bool CanReplaceModId()
        {
            return ModuleId == Core.Instance.ModuleId || CanReplaceManModId();
        }

        private bool CanReplaceManModId()
        {
            // The core's module id is compared as is against combined ids produced by
            // CalculateChecksum.
            int checksum = Core.Instance.ModuleId;
            List<Privevex.Noah.ClientIF.IModuleAlias> moduleAliases =
                ((Privevex.Noah.ClientIF.ISettings)Core.Instance.GetClientCore()).GetModuleAliases(Core.Instance.InstanceId);
            if (moduleAliases != null)
            {
                foreach (Privevex.Noah.ClientIF.IModuleAlias moduleAlias in moduleAliases)
                {
                    // The alias's own combined id; it must equal the core's module id for this
                    // alias to apply.
                    int moduleAliasChecksum = CalculateChecksum(moduleAlias.ManModIds(Core.Instance.InstanceId));
                    // The replaceable ids are fetched twice, once for the null test and again to
                    // iterate; the first id equal to this action's ModuleId returns true.
                    if (moduleAlias.CanReplaceManModIds(Core.Instance.InstanceId) != null)
                    {
                        foreach (Privevex.Noah.ClientIF.IManufacModulIds aliasManIds in
                            moduleAlias.CanReplaceManModIds(Core.Instance.InstanceId))
                        {
                            int aliasChecksum = CalculateChecksum(aliasManIds);
                            if (checksum == moduleAliasChecksum && ModuleId == aliasChecksum)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool IsInvalidReferenceId()
        {
            // Throws rather than answering for a detached action, since there is no list to
            // search.
            if (Parent == null)
                throw new InvalidOperationException(@"The references can only be checked for an action held by an unbound action list.");
            // Scans every action in the parent list, this one included, through the
            // ReferencedActions getter, which may load references from the server and returns a
            // copy; returns true as soon as any list holds this Id.
            foreach (UnboundAction action in Parent)
            {
                if (action.ReferencedActions!=null)
                {
                    int[] data = action.ReferencedActions;
                    int i = 0, read = 0;
                    for (i = 0; i < data.Length; i++)
                    {
                        read = data[i];
                        if (Id == read)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns true or throws InvalidOperationException; no path returns false, so callers'
        /// early returns on false are never taken. Checks run in a fixed order: archive flag,
        /// detached action (allowed without further checks), creation date, references from other
        /// actions, then module ownership.
        /// </summary>
        private bool CheckEditable()
        {
            const string action = "Editing an unbound action is not allowed ";
            if (_isArchive)
            {
                logger.InfoFormat(action + "on an archived instance.");
                throw new InvalidOperationException(action + "on an archived instance.");
            }
            if (_parent == null)
            {
                return true;
            }
            // Reading CreateDate may load it from the server. Only calendar days are compared, so
            // an action created at 23:59 and checked at 00:01 the next day is refused unless the
            // core's EditOldActions is set.
            DateTime createDate = CreateDate;
            if (createDate.Date != ((Privevex.Noah.ClientIF.IClientCore)Core.Instance.GetClientCore()).NoahServerTime(Core.Instance.InstanceId).Date
                && !Core.Instance.EditOldActions)
            {
                logger.InfoFormat(action + "when it was created on a date other than the server date.");
                throw new InvalidOperationException(@"Editing an unbound action created a date other than " +
                    "the connected server date. Check the EditOldActions in the Core.");
            }
            if (IsInvalidReferenceId())
            {
                logger.InfoFormat(action + "when it is referenced by another action.");
                throw new InvalidOperationException(action + "when it is referenced by another action.");
            }
            // The action's own module is accepted first, then alias rules; any other module throws
            // below.
            if (ModuleId == Core.Instance.ModuleId)
            {
                return true;
            }
            if (CanReplaceManModId())
            {
                return true;
            }
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat(@"Editing the unbound action with id #{0} is not allowed when it belongs to a different module.", Id);
            }
            throw new InvalidOperationException(action + "when it belongs to a different module.");
        }

        /// <summary>
        /// Sets the public data of this action.
        /// </summary>
        public void SetPublicData(byte[] data)
        {
            if (!CheckEditable())
                return;
            byte[] newData;
            if (_parent == null)
            {
                _publicData = data == null ? null : (byte[])data.Clone();
            }
            else if (data == null)
            {
                Update(null, null, _moduleId, new byte[0], null, null, null, null, null, null, null);
                _publicData = new byte[0];
            }
            else
            {
                newData = (byte[])data.Clone();
                Update(null, null, _moduleId, newData, null, null, null, null, null, null, null);
                _publicData = newData;
            }
            changedPropertyNames["PublicData"] = true;
        }

        /// <summary>
        /// Gets or sets the ids of the actions this action refers to.
        /// </summary>
        public int[] ReferencedActions
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("ReferencedActions"))
                {
                    _referencedActions = (_clientInterface != null) ? _clientInterface.ReferencedActionIDs(Core.Instance.InstanceId) : null;
                    changedPropertyNames["ReferencedActions"] = true;
                }
                // A copy is returned so the cached ids cannot be changed through the result.
                return _referencedActions == null ? null : (int[])_referencedActions.Clone();
            }
            set
            {
                if (!CheckEditable())
                    return;
                int[] newValue;
                if (_parent == null)
                {
                    _referencedActions = value == null ? null : (int[])value.Clone();
                }
                else if (value == null)
                {
                    // With a parent, null is sent and stored as an empty array, as for the byte
                    // data.
                    Update(null, null, _moduleId, null, null, new int[0], null, null, null, null, null);
                    _referencedActions = new int[0];
                }
                else
                {
                    newValue = (int[])value.Clone();
                    Update(null, null, _moduleId, null, null, newValue, null, null, null, null, null);
                    _referencedActions = newValue;
                }
                changedPropertyNames["ReferencedActions"] = true;
            }
        }

        /// <summary>
        /// Gets the initials of the user who created this module message
        /// </summary>
        public string UserInitials
        {
            get
            {
                if (!changedPropertyNames.ContainsKey("UserInitials"))
                {
                    _userInitials = (_clientInterface != null) ? _clientInterface.UserInitials(Core.Instance.InstanceId) : null;
                    changedPropertyNames["UserInitials"] = true;
                }
                return _userInitials;
            }
            internal set
            {
                _userInitials = value;
                changedPropertyNames["UserInitials"] = true;
            }
        }
        /// <summary>
        /// Dropping a key makes the next read of that property fetch from the server again,
        /// discarding any locally held value; an unknown name is ignored.
        /// </summary>
        internal void RemoveChange(string propertyName)
        {
            if (changedPropertyNames.ContainsKey(propertyName))
            {
                changedPropertyNames.Remove(propertyName);
            }
        }        
        /// <summary>
        /// Every property reloads on its next read, including the lazy arrays and, for an action
        /// with a parent, the data type.
        /// </summary>
        internal void ClearChanges()
        {
            changedPropertyNames.Clear();
        }
        #endregion //public methods and properties

        /// <summary>
        /// Oldest creation date sorts first and equal dates fall back to Id: the same date with Ids
        /// 5 and 9 gives -4, so 5 comes first. Reading CreateDate may load it from the server for
        /// either instance.
        /// </summary>
        public int CompareTo(UnboundAction other)
        {
            if (CreateDate == other.CreateDate)
            {
                return (Id - other.Id);                
            }
            return CreateDate < other.CreateDate ? -1 : 1;
        }
    }
}
