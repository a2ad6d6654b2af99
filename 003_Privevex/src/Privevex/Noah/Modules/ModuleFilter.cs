/*
 * Describes which modules a Modules collection should show: a category and, optionally, a protocol
 * within it. Modules.Filter attaches a filter by setting Parent and installs Matches as the
 * collection's predicate, so Matches reads the current fields on every call. Reset clears the
 * criteria and detaches the filter from its parent, while Copy produces an unattached filter with
 * new category and protocol objects.
 */
using log4net;
using System.Reflection;
namespace Privevex.Noah.Modules
{
	public partial class ModuleFilter
	{
		private static readonly ILog Log;
		private Modules _parent;
		private ModuleCategory _category;
		private Protocol _protocol;
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Reset()
		{
			// With no category the filter is already inactive, so Reset returns without clearing a
			// protocol or notifying the parent.
			if (_category == null)
			{
				return;
			}
			_category = null;
			_protocol = null;
			if (Parent != null)
			{
				// ApplyFilter(null) clears both the parent's filter and its predicate, so the
				// parent stops using this instance.
				Parent.ApplyFilter(null);
			}
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ModuleFilter Copy()
		{
			// The copy gets no Parent, so it is attached to no collection until it is assigned to
			// a Modules.Filter.
			ModuleFilter moduleFilter = new ModuleFilter();
			moduleFilter._protocol = _protocol == null ? null : new Protocol(_protocol);
			moduleFilter._category = _category == null ? null : new ModuleCategory(_category);
			return moduleFilter;
		}
		public ModuleCategory Category
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _category;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_category = value;
			}
		}
		public Protocol Protocol
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _protocol;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_protocol = value;
			}
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal bool Matches(Module a)
		{
			// Without a category nothing is filtered, as in Reset.
			if (_category == null)
			{
				return true;
			}
			if (a.Category.Code != _category.Code)
			{
				return false;
			}
			bool result = true;
			// Example: with filter protocol 5 and module protocols 3 and 5, the first pass sets
			// result to false and the second returns true. A module with no protocols keeps result
			// true and passes.
			if (_protocol != null)
			{
				foreach (Protocol protocol in a.Protocols)
				{
					if (_protocol.Number == protocol.Number)
					{
						return true;
					}
					result = false;
				}
			}
			return result;
		}
		public Modules Parent
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _parent;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal set
			{
				_parent = value;
			}
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ModuleFilter()
		{
			BaseConstructor(this);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static ModuleFilter()
		{
			Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}
}
