namespace Privevex.Noah.Modules
{
	public sealed partial class Modules
	{
		/// <summary>
		/// Stands for the base constructor call, which the compiler already makes; does nothing.
		/// </summary>
		private static void BaseConstructor(object collection)
		{
		}
	}
}
