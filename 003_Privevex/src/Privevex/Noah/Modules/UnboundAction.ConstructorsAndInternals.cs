using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Constructors and the members that the collections, the event handler and ModuleAPI call.
    /// </summary>
    public sealed partial class UnboundAction
    {
        private string _state;

        /// <summary>
        /// A new unbound action that is not on the server yet; UnboundActions.Add stores it.
        /// </summary>
        public UnboundAction()
            : this((IUnBoundAction)null, (UnboundActions)null)
        {
        }

        /// <summary>
        /// Wraps a server unbound action and loads its scalar fields in one call.
        /// </summary>
        internal UnboundAction(IUnBoundAction clientInterface, UnboundActions parent)
        {
            _clientInterface = clientInterface;
            _parent = parent;
            if (clientInterface != null)
            {
                LoadFromBackingStore();
            }
        }

        /// <summary>
        /// Deep copy without a parent, so editing the copy never writes to the server.
        /// </summary>
        private UnboundAction(UnboundAction other)
        {
            _clientInterface = other._clientInterface;
            foreach (KeyValuePair<string, bool> loaded in other.changedPropertyNames)
            {
                changedPropertyNames[loaded.Key] = loaded.Value;
            }
            Id = other.Id;
            _actionGroup = other._actionGroup;
            _createDate = other._createDate;
            _lastModifiedDate = other._lastModifiedDate;
            _description = other._description;
            _deviceType = other._deviceType;
            _hidden = other._hidden;
            _moduleId = other._moduleId;
            _dataType = other._dataType == null ? null : other._dataType.Copy();
            _module = other._module;
            _privateData = other._privateData == null ? null : (byte[])other._privateData.Clone();
            _publicData = other._publicData == null ? null : (byte[])other._publicData.Clone();
            _referencedActions = other._referencedActions == null ? null : (int[])other._referencedActions.Clone();
            _userInitials = other._userInitials;
            _state = other._state;
        }

        public int ActionId
        {
            get { return Id; }
        }

        public int UnboundActionId
        {
            get { return Id; }
        }

        /// <summary>
        /// When the unbound event occurred: the time the server created the action.
        /// </summary>
        public DateTime OccurrenceTime
        {
            get { return CreateDate; }
        }

        internal IUnBoundAction NoahObject
        {
            get { return _clientInterface; }
        }

        internal bool IsCreatedByCurrentModule()
        {
            return CanReplaceModId();
        }

        /// <summary>
        /// Reads the action again from the server after it changed there.
        /// </summary>
        internal void Refresh()
        {
            ClearChanges();
            // LoadFromBackingStore keeps a data type that is already held.
            _dataType = null;
            LoadFromBackingStore();
        }

        /// <summary>
        /// Keeps "ACTIVE" or "INACTIVE" as the server last announced it.
        /// </summary>
        internal void SetState(string state)
        {
            _state = state;
        }

        /// <summary>
        /// Sets the cached referenced ids only, with no checks and no server write: the clean-up
        /// after the server announced that a referenced unbound action was removed.
        /// </summary>
        internal int[] CachedReferencedActions
        {
            set
            {
                _referencedActions = value;
                changedPropertyNames["ReferencedActions"] = true;
            }
        }
    }
}
