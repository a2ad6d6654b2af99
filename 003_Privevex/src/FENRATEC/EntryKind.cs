namespace FENRATEC
{
	/// <summary>
	/// The mode of ChannelSettings and ChannelSettingsB and the kind of RecordEntry. A signed 16-bit code stored as read; the files name none of its
	/// members, so none is declared.
	/// </summary>
	internal enum EntryKind : short
	{
	}
}
