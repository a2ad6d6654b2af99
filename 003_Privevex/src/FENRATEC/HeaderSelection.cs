namespace FENRATEC
{
	/// <summary>
	/// Selection1 and Selection2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderSelection : short
	{
	}
}
