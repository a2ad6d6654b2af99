namespace FENRATEC
{
	/// <summary>
	/// Mode1 and Mode2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderMode : short
	{
	}
}
