using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 3 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section3Entry
	{
		internal Section3Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
