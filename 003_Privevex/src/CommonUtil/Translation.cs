namespace CommonUtil
{
	/// <summary>
	/// The hidden-string accessor. The string table it read is not part of this code, and no text is
	/// decoded or written in its place: each id gives an opaque token made from the number ("#19868"),
	/// so logging and formatting with it still work. Every other hidden-string call forwards here.
	/// </summary>
	internal static class Translation
	{
		internal static string MapString(int id)
		{
			return "#" + id;
		}
	}
}
