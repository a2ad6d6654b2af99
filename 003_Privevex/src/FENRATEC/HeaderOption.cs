namespace FENRATEC
{
	/// <summary>
	/// Option1 and Option2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderOption : short
	{
	}
}
