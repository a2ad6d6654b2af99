using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// The one item that follows the header of an EntryRecord. Nothing in the files fixes its byte layout (no comment gives its size
	/// or fields, and no readable struct is tied to it), so none is invented: reading one throws
	/// NotSupportedException before any byte is consumed.
	/// </summary>
	internal struct EntryRecordItem
	{
		internal EntryRecordItem(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
