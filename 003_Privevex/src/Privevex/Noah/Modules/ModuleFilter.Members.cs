namespace Privevex.Noah.Modules
{
	public partial class ModuleFilter
	{
		/// <summary>
		/// Obfuscator leftover standing for the base constructor call, which has already run.
		/// </summary>
		private static void st(object filter)
		{
		}
	}
}
