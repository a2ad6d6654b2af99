namespace FENRATEC
{
	/// <summary>
	/// Variant1 and Variant2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderVariant : short
	{
	}
}
