namespace FENRATEC
{
	/// <summary>
	/// Setting1 and Setting2 of RecordHeader. A signed 16-bit code stored as read; the files name none of its
	/// members, so none is declared.
	/// </summary>
	internal enum HeaderSetting : short
	{
	}
}
