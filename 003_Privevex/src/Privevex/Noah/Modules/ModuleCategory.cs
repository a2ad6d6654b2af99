/*
 * Holds a category's short numeric code and its name, plus an internal back-link to the category
 * collection that owns it. ModuleFilter compares categories by code alone, and when it copies a
 * filter it copies the category through the copy constructor, which leaves the link unset.
 */
namespace Privevex.Noah.Modules
{
	public class ModuleCategory : NoahObjectBase
	{
		/// <summary>
		/// Compared against a module's category code in ModuleFilter.Matches, so two categories
		/// with equal codes but different names count as the same.
		/// </summary>
		private short _code;
		private string _name;
		/// <summary>
		/// Internal, so outside code cannot attach a category to a collection; it stays null after
		/// the copy constructor.
		/// </summary>
		private ModuleCategories _parent;
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ModuleCategory()
		{
		}
		/// <summary>
		/// Copies Code and Name; the copy belongs to no collection.
		/// </summary>
		public ModuleCategory(ModuleCategory other)
		{
			_code = other._code;
			_name = other._name;
		}
		public short Code
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _code;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_code = value;
			}
		}
		public string Name
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _name;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_name = value;
			}
		}
		internal ModuleCategories Parent
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _parent;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_parent = value;
			}
		}
	}
}
