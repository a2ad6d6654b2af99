namespace Privevex.Noah.Modules
{
	public partial class ModuleCategories
	{
		/// <summary>
		/// Stands for the base constructor call, which the compiler already makes; does nothing.
		/// </summary>
		private static void BaseConstructor(object collection)
		{
		}
	}
}
