namespace FENRATEC
{
	/// <summary>
	/// Format1 and Format2 of RecordHeader: a signed 16-bit code, stored as read.
	/// Its values have no names.
	/// </summary>
	internal enum HeaderFormat : short
	{
	}
}
