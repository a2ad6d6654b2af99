using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// The one item that follows the header of an EntryRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct EntryRecordItem
	{
		internal EntryRecordItem(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
