/*
 * A module-category collection that only code inside this assembly can construct, because its
 * constructor is internal.
 */
namespace Privevex.Noah.Modules
{
	public partial class ModuleCategories : NoahObjectCollection<ModuleCategory>
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal ModuleCategories()
		{
			BaseConstructor(this);
		}
	}
}
