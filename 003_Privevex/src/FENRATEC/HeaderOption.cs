namespace FENRATEC
{
	/// <summary>
	/// Option1 and Option2 of RecordHeader. A signed 16-bit code stored as read; the files name none of its
	/// members, so none is declared.
	/// </summary>
	internal enum HeaderOption : short
	{
	}
}
