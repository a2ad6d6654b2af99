using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 5 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section5Entry
	{
		internal Section5Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
