namespace Privevex.Noah.Modules
{
	public sealed partial class Modules
	{
		/// <summary>
		/// Obfuscator leftover standing for the base constructor call, which has already run.
		/// </summary>
		private static void sw(object collection)
		{
		}
	}
}
