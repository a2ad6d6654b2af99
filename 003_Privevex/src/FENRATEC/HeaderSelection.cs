namespace FENRATEC
{
	/// <summary>
	/// Selection1 and Selection2 of RecordHeader. A signed 16-bit code stored as read; the files name none of its
	/// members, so none is declared.
	/// </summary>
	internal enum HeaderSelection : short
	{
	}
}
