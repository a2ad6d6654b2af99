namespace Privevex.Noah.Modules
{
	using Privevex.Noah.ClientIF;
	using System.Collections.Generic;
	using System.ComponentModel;

	/// <summary>
	/// Constructors and the internal members that the collections and the event handlers call.
	/// </summary>
	public sealed partial class Action : INotifyPropertyChanged
	{
		/// <summary>
		/// A new action that is not in the database yet; Actions.Add stores it on the server.
		/// </summary>
		public Action()
			: this((IAction)null, (Actions)null)
		{
		}

		/// <summary>
		/// Wraps a server action. One Retrieve call fills the scalar fields right away.
		/// </summary>
		internal Action(IAction framework, Actions parent)
		{
			this.framework = framework;
			this.parent = parent;
			this.loadedProperties = new Dictionary<string, bool>();
			if (framework != null)
			{
				this.LoadFromFramework();
			}
		}

		/// <summary>
		/// Copies the cached values and their loaded flags. The copy has no parent, so its setters
		/// change only the copy, never the original's server record; it keeps the framework, so
		/// values not loaded yet are still read from the original's server record.
		/// </summary>
		private Action(Action other)
		{
			this.framework = other.framework;
			this.loadedProperties = new Dictionary<string, bool>(other.loadedProperties);
			this.Id = other.Id;
			this.actionGroup = other.actionGroup;
			this.createDate = other.createDate;
			this.lastModifiedDate = other.lastModifiedDate;
			this.description = other.description;
			this.deviceType = other.deviceType;
			this.hidden = other.hidden;
			this.moduleId = other.moduleId;
			this.dataType = other.dataType == null ? null : other.dataType.Copy();
			this.module = other.module;
			this.privateData = other.privateData == null ? null : (byte[])other.privateData.Clone();
			this.publicData = other.publicData == null ? null : (byte[])other.publicData.Clone();
			this.referencedActionIds = other.referencedActionIds == null ? null : (int[])other.referencedActionIds.Clone();
			this.userInitials = other.userInitials;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int ActionId
		{
			get { return this.Id; }
		}

		/// <summary>
		/// Reads the action again from the server after it changed there.
		/// </summary>
		internal void ParseCtrlInfo()
		{
			lock (this.ActionLock)
			{
				this.ClearLoadedFlags();
				// LoadFromFramework keeps a data type that is already held.
				this.dataType = null;
				this.LoadFromFramework();
			}
		}

		internal void NotifyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		internal bool CanRemove()
		{
			return this.IsOwnedByCurrentModule();
		}

		internal IAction GetClientAction()
		{
			return this.FrameworkAction;
		}

		/// <summary>
		/// Sets the cached referenced ids only, with no checks and no server write: the clean-up
		/// after the server announced that a referenced action was removed.
		/// </summary>
		internal int[] CachedReferencedActions
		{
			set
			{
				this.referencedActionIds = value;
				this.loadedProperties["ReferencedActionIDs"] = true;
			}
		}
	}
}
