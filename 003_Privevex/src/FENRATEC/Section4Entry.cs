using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 4 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section4Entry
	{
		internal Section4Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
