using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 9 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section9Entry
	{
		internal Section9Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
