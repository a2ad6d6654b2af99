namespace FENRATEC
{
	/// <summary>
	/// The mode of ChannelSettings and ChannelSettingsB and the kind of RecordEntry:
	/// a signed 16-bit code, stored as read. Its values have no names.
	/// </summary>
	internal enum EntryKind : short
	{
	}
}
