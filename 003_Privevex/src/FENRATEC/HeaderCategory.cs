namespace FENRATEC
{
	/// <summary>
	/// Category1 and Category2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderCategory : short
	{
	}
}
