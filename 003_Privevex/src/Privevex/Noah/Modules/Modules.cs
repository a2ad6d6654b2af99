/*
 * Module collection that holds at most one ModuleFilter and turns it into the base collection's
 * FilterPredicate. Assigning Filter sets the filter's Parent and then installs its Matches, while
 * assigning null removes both.
 */
using System;
namespace Privevex.Noah.Modules
{
	public sealed partial class Modules : NoahObjectCollection<Module>
	{
		private ModuleFilter _filter;
		/// <summary>
		/// Guards _filter and FilterPredicate. Monitor locks are reentrant, so the Filter setter
		/// can call ApplyFilter while it already holds this lock.
		/// </summary>
		private readonly object _syncRoot;
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void ApplyFilter(ModuleFilter a)
		{
			lock (_syncRoot)
			{
				_filter = a;
				if (a == null)
				{
					FilterPredicate = null;
				}
				else
				{
					// Filter returns a here, so the predicate is bound to that instance, and later
					// changes to its Category or Protocol reach it without reapplying.
					FilterPredicate = new Predicate<Module>(Filter.Matches);
				}
			}
		}
		public ModuleFilter Filter
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				lock (_syncRoot)
				{
					return _filter;
				}
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				lock (_syncRoot)
				{
					if (value == null)
					{
						ApplyFilter(null);
						_filter = null;
					}
					else
					{
						value.Parent = this;
						_filter = value;
						ApplyFilter(value);
					}
				}
			}
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Modules()
		{
			_syncRoot = new object();
			BaseConstructor(this);
		}
	}
}
