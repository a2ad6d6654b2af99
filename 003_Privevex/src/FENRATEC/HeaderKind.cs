namespace FENRATEC
{
	/// <summary>
	/// Kind1 and Kind2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderKind : short
	{
	}
}
