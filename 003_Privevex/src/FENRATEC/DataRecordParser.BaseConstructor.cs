namespace FENRATEC
{
	internal partial class DataRecordParser
	{
		/// <summary>Stands for the base constructor call, which the compiler already makes; does nothing.</summary>
		static void BaseConstructor(object self)
		{
		}
	}
}
