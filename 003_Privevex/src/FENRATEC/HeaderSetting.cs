namespace FENRATEC
{
	/// <summary>
	/// Setting1 and Setting2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderSetting : short
	{
	}
}
