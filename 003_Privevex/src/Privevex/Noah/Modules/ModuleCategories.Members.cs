namespace Privevex.Noah.Modules
{
	public partial class ModuleCategories
	{
		/// <summary>
		/// Obfuscator leftover standing for the base constructor call, which has already run.
		/// </summary>
		private static void AENHFKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(object collection)
		{
		}
	}
}
